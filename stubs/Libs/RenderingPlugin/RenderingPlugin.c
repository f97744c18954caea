/* Stand-in for the native movie plugin "RenderingPlugin" that src/RenderingPlugin.cs imports: no
 * video is decoded or drawn. Setup loads a movie of a set length and size whatever the file; the
 * times the client sends with SetTimeFromUnity play it, and when they pass its end the finished
 * callback is called, once. Only the functions the client calls are here. */
#include <stdio.h>
#include <stddef.h>

#define MOVIE_SECONDS 5.0f
#define MOVIE_WIDTH 1920
#define MOVIE_HEIGHT 1080

typedef void (*Callback_Void)(void);
typedef void (*Callback_String)(const char *);

static Callback_Void movieFinished;
static Callback_String debugLog;
static int loaded;
static int finished;
static float startTime;
static void *texture;

static void logLine(const char *text)
{
    if (debugLog) {
        debugLog(text);
    }
}

/* The movie starts at fTime on the clock SetTimeFromUnity uses. */
void Setup(const char *strMoviePath, float fTime, Callback_Void cbMovieFin, Callback_String cbDebugLog)
{
    char line[1024];
    movieFinished = cbMovieFin;
    debugLog = cbDebugLog;
    loaded = 1;
    finished = 0;
    startTime = fTime;
    snprintf(line, sizeof line, "loaded %s: %dx%d, %.1f s", strMoviePath, MOVIE_WIDTH, MOVIE_HEIGHT, MOVIE_SECONDS);
    logLine(line);
}

void SetTimeFromUnity(float t)
{
    if (loaded && !finished && t - startTime >= MOVIE_SECONDS) {
        finished = 1;
        logLine("movie finished");
        if (movieFinished) {
            movieFinished();
        }
    }
}

void SetTextureFromUnity(void *tex)
{
    texture = tex;
}

int GetVideoWidth(void)
{
    return loaded ? MOVIE_WIDTH : 0;
}

int GetVideoHeight(void)
{
    return loaded ? MOVIE_HEIGHT : 0;
}

/* Releases the movie; the callbacks stay until ClearCallbacks. */
void Reset(void)
{
    loaded = 0;
    finished = 0;
    texture = NULL;
}

void ClearCallbacks(void)
{
    movieFinished = NULL;
    debugLog = NULL;
}
