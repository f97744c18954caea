// Part of the start (stubs/Player): the self-contained test beds (--test-bed NAME), each a scene
// holding that component with the fields such a test scene gives it, run with the console's keys.
// Several components of one bed load the same scene (the lag test bed, the collision grid, the
// effects, the body, Pure Data). The public methods only the editor's inspector calls (ArtemisTest.Spawn, Test.BuildPaths,
// ...) take F1, F2, ... (InspectorButtons). Blank art; what the beds draw is not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneObjects;

namespace Player
{
    public static class TestBedScenes
    {
        /// <summary>
        /// The beds by component name.
        /// </summary>
        public static readonly Dictionary<string, Action> Beds = new Dictionary<string, Action>
        {
            { "LGLocal", Lag }, { "LGNetwork", Lag }, { "LGRemote", Lag }, { "LGServer", Lag },
            { "CollisionTest", CollisionTest }, { "CollisionTestGrid", CollisionGrid }, { "CollisionTestPlayer", CollisionGrid },
            { "GameMathTest", GameMathTest }, { "StaggerTest", () => Script(Obj("StaggerTest"), "StaggerTest") }, { "Test", RasterTest },
            { "EffectTester", () => Script(Obj("EffectTester"), "EffectTester") },
            { "EffectTestSpawner", EffectSpawner }, { "EffectTestProjectile", EffectSpawner },
            { "loopScript", Loop }, { "lightScript", FadingLight }, { "PopupNumberTester", PopupNumbers },
            { "BodyTester", BodyTester },
            { "BodyStateTestKeys", Body }, { "LocalTestController", Body }, { "RandomInputState", Body }, { "FootstepTestSpawner", Footsteps },
            { "TestAnimationEvents", () => Script(Obj("TestAnimationEvents"), "TestAnimationEvents") }, { "Frogman_b_ctrl", Frogman },
            { "ArtemisTest", Artemis }, { "GameTimeTest", () => Script(Obj("GameTimeTest"), "GameTimeTest") },
            { "TimeCheckCube", () => Script(Obj("TimeCheckCube"), "TimeCheckCube") }, { "CommandTest", CommandTest },
            { "TestYaml", () => Script(Obj("TestYaml"), "TestYaml") }, { "UnityUITemplatesTest", TemplatesTest },
            { "DrawManyMeshes", () => Script(Obj("DrawManyMeshes"), "DrawManyMeshes") }, { "MassInstantiator", MassInstantiator },
            { "SlowMe", () => Set(Script(Obj("SlowMe"), "SlowMe"), "SleepTimeInMs", 50) },
            { "PlayMovieTextureExample", () => Movie("PlayMovieTextureExample") }, { "PlayMovieTextureExample_GarraNia", () => Movie("PlayMovieTextureExample_GarraNia") },
            { "LibPdFilterRead", PureData }, { "GUITextScript", PureData }, { "GUIToggleScript", PureData },
            { "PureDataFilterRead", PureData }, { "PureDataAudioChannel", PureData },
        };

        /// <summary>
        /// Loads the bed's scene (on the next frame) with the console; false for a name that is
        /// not a bed.
        /// </summary>
        public static bool Boot(string name)
        {
            Action builder;
            if (!Beds.TryGetValue(name, out builder))
            {
                Console.WriteLine("[test-bed] no test bed " + name + "; the beds: " + string.Join(", ", Beds.Keys));
                return false;
            }
            UnityEngine.Object.DontDestroyOnLoad(new GameObject("Terminal").AddComponent<Terminal>().gameObject);
            SceneManager.RegisterBuilder(name, builder);
            SceneManager.LoadScene(name);
            return true;
        }

        /// <summary>
        /// The lag test bed: the local object the arrow keys move, its state on the fake server and
        /// its remote view, over a transport of 0.1 s ping with jitter and loss.
        /// </summary>
        private static void Lag()
        {
            Script(Obj("Network"), "LGNetwork");
            foreach (var part in new[] { "LGLocal", "LGServer", "LGRemote" })
            {
                Set(Script(Obj(part.Substring(2)), part), "Id", 1);
            }
        }

        /// <summary>
        /// A sphere cast from the sphere to its target, past a box in between.
        /// </summary>
        private static void CollisionTest()
        {
            var go = Obj("CollisionTest");
            go.AddComponent<SphereCollider>().radius = 0.5f;
            var target = Obj("Target").transform;
            target.position = new Vector3(10f, 0f, 0f);
            Obj("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(5f, 0f, 0f);
            Set(Script(go, "CollisionTest"), "Target", target);
        }

        /// <summary>
        /// A 30 x 30 collision grid of 30 x 30 cells (its built-in walls) with the box it tests
        /// against a target, and the player box (0.5 wide) the arrow keys move over it.
        /// </summary>
        private static void CollisionGrid()
        {
            var gridGo = Obj("CollisionTestGrid");
            gridGo.SetActive(false);
            var grid = Script(gridGo, "CollisionTestGrid");
            Set(grid, "Area", new Rect(0f, 0f, 30f, 30f));
            Set(grid, "CellsW", 30);
            Set(grid, "CellsH", 30);
            Set(grid, "Threshold", 1);
            Set(grid, "Box", Obj("Box").transform);
            var target = Obj("Target").transform;
            target.position = new Vector3(20f, 0f, 20f);
            Set(grid, "Target", target);
            gridGo.SetActive(true);
            var player = Script(Obj("CollisionTestPlayer"), "CollisionTestPlayer");
            Set(player, "GridCollision", grid);
            if (player != null)
            {
                player.transform.position = new Vector3(9f, 0f, 10.5f);
                player.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// A trapezoid from (0, 0), 2 wide, to (10, 0), 6 wide, and the point tested against it.
        /// </summary>
        private static void GameMathTest()
        {
            var test = Script(Obj("GameMathTest"), "GameMathTest");
            Set(test, "From", new Vector2(0f, 0f));
            Set(test, "To", new Vector2(10f, 0f));
            Set(test, "FromSize", 2f);
            Set(test, "ToSize", 6f);
            Set(test, "Point", Obj("Point").transform);
        }

        /// <summary>
        /// The image vectorizer on a painted layer (a road crossing a lake), with the path and zone
        /// meshes it builds.
        /// </summary>
        private static void RasterTest()
        {
            var tex = new Texture2D(32, 32) { name = "layer" };
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    bool lake = (x - 20) * (x - 20) + (y - 20) * (y - 20) <= 36;
                    tex.SetPixel(x, y, y == 8 || y == 9 ? Color.red : lake ? Color.blue : new Color(0f, 0f, 0f, 0f));
                }
            }
            tex.Apply();
            var test = Script(Obj("Test"), "Test");
            foreach (var part in new[] { "ObjPath", "ObjZone" })
            {
                var go = Obj(part);
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
                Set(test, part, go);
            }
            Set(test, "Tex", tex);
            Set(test, "AxisX", Vector3.right);
            Set(test, "AxisY", Vector3.forward);
            Set(test, "AxisUp", Vector3.up);
            var raster = Obj("Raster").AddComponent<RasterConfig>();
            raster.Config = new UKImageVectorization.RasterConfig { CellSize = 1 };
            Set(test, "RasterConfig", raster);
            Inspector(test, "BuildPaths", "BuildMeshPath", "BuildAreas", "BuildMeshZone", "Clear");
        }

        /// <summary>
        /// Casts at a target 10 ahead every 1.5 s: a spawn effect, after 0.5 s the projectile (its
        /// particles stop on impact) flying at 10 per second, its explosion with a fading flash.
        /// </summary>
        private static void EffectSpawner()
        {
            var spawner = Script(Obj("EffectTestSpawner"), "EffectTestSpawner");
            var projectile = Obj("Projectile");
            projectile.AddComponent<ParticleSystem>();
            Script(projectile, "StopParticlesOnImpact");
            var explosion = Obj("Explosion");
            explosion.AddComponent<UnityEngine.Light>();
            Script(explosion, "lightScript");
            Set(spawner, "PrefabProjectile", GameObject.MakePrefab(projectile));
            Set(spawner, "PrefabExplosion", GameObject.MakePrefab(explosion));
            Set(spawner, "PrefabSpawn", GameObject.MakePrefab(Obj("Spawn")));
            Set(spawner, "ProjectileSpawn", Obj("ProjectileSpawn").transform);
            var target = Obj("Target").transform;
            target.position = new Vector3(0f, 0f, 10f);
            Set(spawner, "Target", target);
            Set(spawner, "CastDelay", 0.5f);
            Set(spawner, "Timeout", 1f);
            Set(spawner, "Speed", 10f);
        }

        private static void Loop()
        {
            Set(Script(Obj("loopScript"), "loopScript"), "chosenEffect", GameObject.MakePrefab(Obj("Effect")));
        }

        private static void FadingLight()
        {
            var go = Obj("lightScript");
            go.AddComponent<UnityEngine.Light>();
            Script(go, "lightScript");
        }

        /// <summary>
        /// A random red number (with its shadow) every 0.5 s, rising 1 while it fades for 1 s.
        /// </summary>
        private static void PopupNumbers()
        {
            Script(Obj("Recycler"), "UKObjectRecycler");
            var popup = Obj("Popup");
            Obj("TextMesh", popup.transform).AddComponent<TextMesh>();
            Obj("TextShadow", popup.transform).AddComponent<TextMesh>();
            var go = Obj("PopupNumberTester");
            var numbers = Script(go, "PopupNumbers");
            Set(numbers, "PopupPrefab", GameObject.MakePrefab(popup));
            Set(numbers, "FadeTime", 1f);
            Set(numbers, "YDistance", 1f);
            Set(Script(go, "PopupNumberTester"), "Timeout", 0.5f);
        }

        /// <summary>
        /// Four spawn points in a row; every 2 s the bodies there are spawned again with a random
        /// weapon and armor of the factory's dbs, alive and dead by turns.
        /// </summary>
        private static void BodyTester()
        {
            // the world's clock and control of bodies (none is controlled here)
            Script(Obj("GameTime"), "GameTime");
            Script(Obj("LocalPlayer"), "LocalControlledManager");
            // the world's mesh factory, its armor and weapon art (blank) under three names each
            var factory = Script(Obj("SkinnedMeshFactory"), "SkinnedMeshFactory") as SkinnedMeshFactory;
            WorldScenes.MeshFactory(factory);
            var weapon = factory.Weapons.Weapons[0];
            var armor = factory.Armors.Armors[0];
            factory.Weapons.Weapons = new[] { "staff", "sword", "bow" }.Select(it => new AssetWeapon { Name = it, Main = weapon.Main }).ToArray();
            factory.Armors.Armors = new[] { "armor_cloth", "armor_leather", "armor_plate" }.Select(it => new AssetArmor { Name = it, Asset = armor.Asset, SkinnedMeshRenderers = armor.SkinnedMeshRenderers }).ToArray();
            Set(Script(Obj("BodyManager"), "BodyManager"), "Prefab", Scenes.Body(factory));
            var spawns = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                var spawn = Obj("Spawn" + i);
                spawn.transform.position = new Vector3(i * 3f, 0f, 0f);
                spawns.Add(spawn);
            }
            var tester = Script(Obj("BodyTester"), "BodyTester");
            Set(tester, "Spawns", spawns);
            Set(tester, "Timeout", 2f);
        }

        /// <summary>
        /// A body (speed 3) wandering within 5 of (10, 0, 10), idling up to 1 s at each target, with
        /// the focus its controller looks for and the input mode it keeps in game; K kills it and
        /// brings it back.
        /// </summary>
        private static void Body()
        {
            var body = Obj("Body");
            body.SetActive(false);
            body.transform.position = new Vector3(10f, 0f, 10f);
            Set(Script(body, "BodyState"), "CurrentMaxSpeed", 3f);
            Script(body, "InputState");
            var wander = Script(body, "RandomInputState");
            Set(wander, "Center", new Vector3(10f, 0f, 10f));
            Set(wander, "Radius", 5f);
            Set(wander, "IdleTime", 1f);
            Script(body, "BodyStateTestKeys");
            var focus = Obj("Focus");
            focus.SetActive(false);
            focus.transform.SetParent(body.transform, false);
            var center = Script(focus, "CenterBetweenObjAndMouse");
            Set(center, "obj", body);
            Set(center, "cursor", Obj("Cursor"));
            focus.SetActive(true);
            body.SetActive(true);
            var input = Obj("Input");
            Script(input, "InputConfigReader");
            Script(input, "InputMode");
            Script(Obj("LocalTestController"), "LocalTestController");
            // the main camera the focus takes to put the cursor where the mouse points
            var camera = Obj("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
        }

        /// <summary>
        /// The footsteps of a cube moving at 2 per second (TimeCheckCube): a step every 1, the three
        /// newest kept, each fading after 2 s.
        /// </summary>
        private static void Footsteps()
        {
            Script(Obj("MapCurrent"), "MapCurrent");
            var feet = new List<GameObject>();
            foreach (var name in new[] { "left", "right" })
            {
                var foot = Obj(name);
                Set(Script(foot, "FootstepDestroyer"), "FadeIn", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
                feet.Add(GameObject.MakePrefab(foot));
            }
            var manager = Script(Obj("FootstepManager"), "FootstepManager");
            Set(manager, "MaxSpawnedFootsteps", 3);
            Set(manager, "PairOfFootsList", new List<FootstepManager.PairOfFoots> {
                new FootstepManager.PairOfFoots { Name = "default", PrefabsLeft = new List<GameObject> { feet[0] }, PrefabsRight = new List<GameObject> { feet[1] } } });
            var spawner = Obj("FootstepTestSpawner");
            Script(spawner, "TimeCheckCube");
            var steps = Script(spawner, "FootstepTestSpawner");
            Set(steps, "Distance", 1f);
            Set(steps, "Duration", 2f);
        }

        /// <summary>
        /// The demo character: up walks (run in battle stance, 2; 1 leaves it), the arrows turn,
        /// the other keys and buttons play its actions.
        /// </summary>
        private static void Frogman()
        {
            var go = Obj("Frogman");
            go.AddComponent<Animator>();
            go.AddComponent<CharacterController>();
            Script(go, "Frogman_b_ctrl");
        }

        /// <summary>
        /// The shared world simulation of 20 wandering characters and one the arrow keys move (F1
        /// spawns them, F2 clears), drawn, dumped to world.data each step.
        /// </summary>
        private static void Artemis()
        {
            var test = Script(Obj("ArtemisTest"), "ArtemisTest");
            Set(test, "Count", 20);
            Set(test, "IsDraw", true);
            Inspector(test, "Spawn", "Clear");
        }

        /// <summary>
        /// The sound command of a quake (a 1 s clip) in MasterAudio's group sfx_robe_quake_cast.
        /// </summary>
        private static void CommandTest()
        {
            var audio = Obj("MasterAudio").AddComponent<MasterAudio>();
            var group = Obj("sfx_robe_quake_cast", audio.transform);
            var variation = Obj("quake1", group.transform).AddComponent<SoundGroupVariation>();
            variation.GetComponent<AudioSource>().clip = AudioClip.Create("quake", 44100, 1, 44100, false);
            Script(Obj("CommandTest"), "CommandTest");
        }

        private static void TemplatesTest()
        {
            var test = Obj("UnityUITemplatesTest");
            test.SetActive(false);
            Script(test, "UnityUITemplatesTest");
            foreach (var name in new[] { "Skills", "Items", "GlobalBalancing" })
            {
                Script(Obj(name, test.transform), name);
            }
            test.SetActive(true);
        }

        /// <summary>
        /// A 10 x 10 grid of copies, 2 apart.
        /// </summary>
        private static void MassInstantiator()
        {
            var test = Script(Obj("MassInstantiator"), "MassInstantiator");
            Set(test, "Prefab", GameObject.MakePrefab(Obj("Copy")));
            Set(test, "Displacement", new Vector3(2f, 0f, 2f));
            Set(test, "W", 10);
            Set(test, "H", 10);
        }

        /// <summary>
        /// A movie on a plane before an orthographic camera (the first example plays it, Space
        /// pauses and Escape stops it; the GarraNia example plays a list of two, Space skips).
        /// </summary>
        private static void Movie(string example)
        {
            Camera camera;
            var movie = TrailerScenes.MoviePlane("example.dorkus", out camera);
            var test = Script(Obj(example), example);
            Set(test, "m_exMovieTex", movie);
            if (example == "PlayMovieTextureExample")
            {
                Set(test, "m_movieCam", camera);
                Set(test, "m_transMoviePlane", movie != null ? movie.transform : null);
            }
            else
            {
                Set(test, "m_examplePlaylist", new[] { "example_1", "example_2" });
            }
        }

        /// <summary>
        /// libpd's example: the patch randomOsc.pd opened, the note it sends shown, its random
        /// oscillator switched; and a channel of the Pd output that an audio source plays.
        /// </summary>
        private static void PureData()
        {
            var go = Obj("LibPd");
            go.AddComponent<AudioSource>();
            Script(go, "LibPdFilterRead");
            Script(go, "GUITextScript");
            Script(go, "GUIToggleScript");
            var channel = Obj("PureDataChannel");
            Script(channel, "PureDataFilterRead");
            var play = Script(channel, "PureDataAudioChannel");
            Set(play, "Channel0", 0);
            Set(play, "Channel1", 1);
            Set(play, "PlayOnStart", true);
        }

        private static void Inspector(Component target, params string[] methods)
        {
            if (target != null)
            {
                var buttons = target.gameObject.AddComponent<InspectorButtons>();
                buttons.Target = target;
                buttons.Methods = methods;
            }
        }
    }

    /// <summary>
    /// The editor's inspector buttons of a test bed: public methods without arguments that only the
    /// editor calls, pressed with F1, F2, ... in the order given.
    /// </summary>
    public class InspectorButtons : MonoBehaviour
    {
        public Component Target;
        public string[] Methods;

        private void Update()
        {
            for (int i = 0; i < Methods.Length; ++i)
            {
                if (Input.GetKeyDown(KeyCode.F1 + i))
                {
                    System.Console.WriteLine("[inspector] " + Target.GetType().Name + "." + Methods[i]);
                    Target.GetType().GetMethod(Methods[i], Type.EmptyTypes).Invoke(Target, null);
                }
            }
        }
    }
}
