/// <summary>
/// Global debug switches, read and written directly by other scripts. The test menu only ever sets
/// SkipTutorials and UnlockAll to true.
/// </summary>
public static class DebugSettings {
   /// <summary>
   /// Sentinel meaning "no setting chosen"; DemoRaceType starts with it.
   /// </summary>
   public static readonly int DEBUG_SETTING_NONE = -1;

   // Debugging In-game UI Buttons that show or hide.  false=hide buttons, true=show buttons
   public static bool HudEngineInfo = false;
   public static bool HudGearShiftDownBtn = false;
   public static bool HudApplyPitchBtn = false;
   public static bool HudTurnBtn = false;
   // Behaviors
   public static bool UseAccelerometerForDrifting = false;
   // Up/Left/Right arrows that appear during drifts.  false=off, true=on
   public static bool InGameDriftArrows = true;
	public static bool ShowLensFlares = true;

   public static bool InSimulation = false;
   public static string GateTimeString = string.Empty;
   public static string AICarPath = string.Empty;

   public static bool ForceUseOnlineRecipe = false; //online = true, false = inline recipe

   public static bool ShowCurrentTutorial = false; //if true, force Player's current tutorial stage to the tutorial example
   public static bool SkipTutorials = false; //skips tutorials completely

   public static bool UnlockAll = false;

   public static bool EnableDebugMenu = true;
   public static bool EnableDemoDebugMenu = false;
    
   public static int DemoRaceType = DEBUG_SETTING_NONE;
   public static int DemoHeistId = 1;

   /// <summary>
   /// FPSHUD checks this every frame. Turning it on creates the counter label, and turning it off
   /// destroys it.
   /// </summary>
   public static bool FpsOn = false;

   public static bool UseBundles = true; //if false, loading assets directly from resources dir instead

   public static bool AlwaysTurbocharged = false; //force the turbo default to on no matter what the config says
   public static bool AlwaysSupercharged = false; //force the supercharger default to on no matter what the config says

   public static bool NoEngines = false;
}
