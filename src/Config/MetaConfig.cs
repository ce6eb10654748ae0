using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;

using ICSharpCode.SharpZipLib.Zip;
using Excel;

namespace Engine.Config
{
  // Defines an Achievement
  public class Achievement
  {
    public Achievement() {}

    public string Id {get; set;} // ID of this achievement
    public int Group {get; set;}
    public string Title {get; set;} // Title of the achievement
    public string Icon {get; set;} // Image of the achievement
    public string Description {get; set;} // Description of the desired state
    public string Action {get; set;} // Type of action needed
    public int Count {get; set;} // How much of the action do the user need to do.
    public string Target {get; set;} // Target of the action if any

    public int CreditReward {get; set;} // Reward of completing this achievement

    public string GetResourceKey() {
      return GetResourceKey(Action, Target);
    }

    public string GetCompletionKey()
    {
      return "Completed_" + Id;
    }

    /// <summary>
    /// Each group completion has its own key, one per group id.
    /// </summary>
    public static string GetGroupCompletionKey(int groupId)
    {
      return "HRCompletedGroup" + groupId;
    }

    /// <summary>
    /// The key is "HR" followed by the action, then the target if there is one. For example, action
    /// "Spin" with target "Slot1" gives "HRSpinSlot1"; with no target it gives "HRSpin".
    /// </summary>
    public static string GetResourceKey(string action, string target)
    {
      System.Text.StringBuilder s = new System.Text.StringBuilder();
      s.Append("HR"+action);
      if (!string.IsNullOrEmpty(target))
        s.Append(target);
      return s.ToString();
    }

    /// <summary>
    /// The enum member's name is used as the action text, so renaming a member changes the stored
    /// keys.
    /// </summary>
    public static string GetResourceKey(AchievementAction action, string target = null)
    {
      return GetResourceKey(action.ToString(), target);
    }
  }

  // Rewards the user for completing all achievements in the group
  public class AchievementGroupReward
  {

    public AchievementGroupReward() {}
    // The type of group this reward is for
    public int Group {get; set;}
    // Type of reward
    public string Type {get; set;}
    // Amount of reward
    public int Amount {get; set;}
    // Description for the reward
    public string RewardText {get; set;}
  }

  /// <summary>
  /// Holds one config entry for each variant, and Variant picks the active entry.
  /// </summary>
  public class ExperimentalConfig<T> where T: class
  {
    public ExperimentalConfig()
    {
      ConfigData = new List<T>();
    }

    internal List<T> ConfigData {
      get; set;
    }

    internal int Variant {
      get; set;
    }

    /// <summary>
    /// Returns null instead of throwing when the variant is out of range or nothing has been
    /// loaded.
    /// </summary>
    public T Current {
      get {
        if (ConfigData != null && Variant < ConfigData.Count)
          return ConfigData[Variant];
        return null;
      }
    }

    /// <summary>
    /// Throws NullReferenceException if ConfigData has been set to null.
    /// </summary>
    public int VariantCount {
      get {
        return ConfigData.Count;
      }
    }

    /// <summary>
    /// A negative variant passes this check, and Current then throws for it.
    /// </summary>
    public bool CanSetVariant(int variant)
    {
      if (ConfigData == null)
        return false;
      if (variant >= VariantCount)
        return false;
      return true;
    }

    /// <summary>
    /// An invalid variant is ignored without error, and the previous choice stays.
    /// </summary>
    public void SetVariant(int variant)
    {
      if (!CanSetVariant(variant))
        return;
      Variant = variant;
    }
  }

  public class MachineBet
  {
    private string mName;
    private List<Bet> mBets;

    public MachineBet() {}

    public string Name {
      get { return mName; }
      set { mName = value; }
    }

    public List<Bet> Bets {
      get { return mBets; }
      set { mBets = value; }
    }
  }

  public class MachineLevel
  {
    public MachineLevel() {}

    public int Level {get; set;}
    /// <summary>
    /// Each array holds one value for each variant.
    /// </summary>
    public double[] RequiredXP {get; set;}
    public double[] LevelUpCreditReward {get; set;}
    public double[] LevelUpSpinReward {get; set;}
    public double[] DailyBonusCreditReward {get; set;}
  }

  public class WheelFTUEConfig
  {
    public WheelFTUEConfig() {}
    public WheelFTUEType Type { get; set; }
    public int Attempt { get; set; }
    public string Result { get; set; }
  }

  // Defines a quest from the Quests sheet
  public class Quest
  {
    public Quest() {}

    public string Name {get; set;}
    public string Title {get; set;}
    public string Description {get; set;}
    public double ResourceTarget {get; set;} // How much of the tracked resource completes the quest
    public string TrackedResource {get; set;}
    public string ClearedResourceOnComplete {get; set;}
    public double RewardCredits {get; set;}
    public string RewardExpSize {get; set;}
    public bool AllOrNothing {get; set;}
  }

  // The action names in the Achievements sheet
  public enum AchievementAction
  {
    Spin,
    Win,
    FiveOfKind,
    FreeSpin,
    Collect,
    BigWin,
    MegaWin,
    EpicWin
  }

  // Whether an achievement's progress is added to or replaced
  public enum AchievementProgress
  {
    Increment,
    Reset
  }

  // The reward types in the WheelRewards sheet
  public enum WheelRewardType
  {
    SmallCredit,
    MediumCredit,
    LargeCredit,
    MassiveCredit,
    PlayerXP,
    PlayerXP2,
    FreeSpin,
    BonusGame
  }

  // Whether a WheelFTUE row forces a wheel reward or a bonus game bundle
  public enum WheelFTUEType
  {
    Wheel,
    BonusGame
  }

  // One slot of the prize wheel, picked by Chance
  public class WheelReward
  {
    public WheelReward() {}

    public WheelRewardType RewardType {get; set;}
    public double Chance {get; set;}
    public int MaxSpins {get; set;}
  }

  // What each wheel reward pays at one player level
  public class WheelRewardPayout
  {
    public WheelRewardPayout() {}

    public int Level {get; set;}
    public double LevelUpSpinReward {get; set;}
    public Dictionary<WheelRewardType, double> RewardMap {get; set;}
  }
}
