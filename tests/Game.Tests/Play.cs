using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The Player's path that the job tests share: a fresh device and account, the terms, the splash, the name, the garage.
static class Play
{
    public static void Run(string line)
    {
        Assert.True(Program.Run(line, TextWriter.Null));
    }

    // Runs frames until done, or fails.
    public static void Until(System.Func<bool> done)
    {
        for (int i = 0; i < 900 && !done(); i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(done());
    }

    // A new player on a fresh device, at the terms of service; the server forgets its accounts unless the new
    // player joins those of other devices.
    public static void NewPlayer(bool sameServer = false)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        if (!sameServer)
        {
            Server.Reset();
        }
        EngineLoop.LoadLevel("boot");
        Run("wait 3");
    }

    // A new player who accepted the terms: signed in as a guest.
    public static void AcceptTerms(bool sameServer = false)
    {
        NewPlayer(sameServer);
        Run("tap LoginTosUI/Button_Accept/Background");
        Run("wait 3");
    }

    // A new guest who tapped through the splash and chose a name: in the garage, with the tutorial done up to step
    // tutorialDone (all of it when pastTutorial).
    public static void ToGarage(bool pastTutorial = false, bool sameServer = false, int tutorialDone = 0)
    {
        AcceptTerms(sameServer);
        Run("tap SplashUI/Continue_btn");
        Run("wait 1");
        if (pastTutorial || tutorialDone > 0)
        {
            // Before the name step, so the tutorial starts in the garage after that step.
            Profile.Instance.LastCompletedTutorialId = pastTutorial ? TutorialManager.TOTAL_TUTORIALS : tutorialDone;
        }
        Run("type LoginNameUI/Input racer");
        Run("tap LoginNameUI/Button_OK");
        Run("wait 3");
    }
}
