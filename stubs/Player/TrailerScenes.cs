// Part of the start (stubs/Player): the attract mode and the trailers. With --attract-mode the menu
// scene holds AttractionMode, as an exhibition build's menu does: after 30 s without input in the
// menu it loads the intro trailer, and a quit loads the outro instead. The trailer scenes
// ("Scenes/trailer_intro", "Scenes/trailer_outro") hold the trailer player: PlayTrailer with the
// movie plane (MimiMovie, played by the native movie plugin's stand-in: a 5 s movie, nothing
// drawn), its orthographic camera, the trailer's sound and the sign shown while the movie is
// stopped. The intro loops until a key goes down, then the client starts again from its first
// scene; the outro plays once and quits.
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneObjects;

namespace Player
{
    public static class TrailerScenes
    {
        /// <summary>The menu holds AttractionMode (--attract-mode).</summary>
        public static bool AttractMode;

        public static void Register()
        {
            SceneManager.RegisterBuilder("Scenes/trailer_intro", () => Trailer("trailer_intro.dorkus", true, "Menu"));
            SceneManager.RegisterBuilder("Scenes/trailer_outro", () => Trailer("trailer_outro.dorkus", false, ""));
        }

        public static void Menu()
        {
            if (AttractMode)
            {
                Script(Obj("AttractionMode"), "AttractionMode");
            }
        }

        /// <summary>
        /// The trailer player for the movie file (under StreamingAssets/movies) and the scene it goes
        /// to after the movie (none: it quits).
        /// </summary>
        private static void Trailer(string movieFile, bool loop, string after)
        {
            Camera camera;
            var movie = MoviePlane(movieFile, out camera);
            var plane = movie != null ? movie.gameObject : null;
            var trailer = Script(Obj("Trailer"), "PlayTrailer");
            Set(trailer, "Audio", trailer != null ? trailer.gameObject.AddComponent<AudioSource>() : null);
            Set(trailer, "Movie", movie);
            Set(trailer, "Camera", camera);
            Set(trailer, "TransMoviePlane", plane != null ? plane.transform : null);
            Set(trailer, "Loading", Obj("Loading"));
            Set(trailer, "ShouldLoop", loop);
            Set(trailer, "GotoSceneAfterFinish", after);
        }

        /// <summary>
        /// The movie plane (MimiMovie) for the movie file under StreamingAssets/movies, before an
        /// orthographic camera.
        /// </summary>
        internal static Component MoviePlane(string movieFile, out Camera camera)
        {
            camera = Obj("Camera").AddComponent<Camera>();
            camera.orthographic = true;
            // MimiMovie picks its material in Awake: the plane wakes once it holds them
            var plane = Obj("MoviePlane");
            plane.SetActive(false);
            plane.AddComponent<MeshRenderer>();
            var movie = Script(plane, "MimiMovie");
            Set(movie, "m_matGamma", new Material(Shader.Find("Unlit/Texture")));
            Set(movie, "m_matLinear", new Material(Shader.Find("Unlit/Texture")));
            Set(movie, "m_strMoviePath", "/movies");
            Set(movie, "m_arStrMovieFiles", new[] { movieFile });
            plane.SetActive(true);
            return movie;
        }
    }
}
