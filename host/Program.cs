// The start: registers the game's scenes, loads the menu and runs frames until the frame limit
// (--frames N, 50 frames a simulated second), printing the log; then the application quits.
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

int frames = 500;
for (int i = 0; i + 1 < args.Length; i++)
    if (args[i] == "--frames") frames = int.Parse(args[i + 1]);

Engine.Reset();
Scenes.Register();
SceneManager.LoadScene(Scenes.Menu);
Engine.Frames(frames);
Engine.Quit();
