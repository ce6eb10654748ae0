/*
 * Loads a game's tuning tables from a binary Excel workbook into one process-wide object and
 * answers gameplay lookups against them. LoadConfig walks every sheet, splits a trailing digit off
 * the name as a variant number, and sends the sheet to a matching Populate method; variant tables
 * are appended to ExperimentalConfig containers whose list position must equal that number, so
 * each table's sheets must come in order from variant 0 upward. SetGameProperties copies either
 * the suffix-1 or the suffix-0 set of managed values into the unsuffixed set that callers read,
 * and SetExperimentValues applies it together with LevelVariants.SetVariant. The query methods
 * (bets per level, level from experience, luck, XP doober counts, achievements) read whatever is
 * current after those calls.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Config;

namespace Engine{
public class GameConfig : BaseConfig
{
    /// <summary>
    /// Created on first read of Instance and cleared by Reset; no lock guards the creation.
    /// </summary>
    private static GameConfig instance;
	/// <summary>
	/// Stays null until a "Doobers" sheet is read. Index 0 always holds 1 and index k holds the
	/// k-th data row's value, which NumberOfXpDoobers uses as a divisor.
	/// </summary>
	private List<int> xpPerDoober;
    /// <summary>
    /// Null until a "Quests" sheet is read, so GetQuest must not be called before that sheet has
    /// loaded.
    /// </summary>
    private Dictionary<string, Quest> quests;
    private List<Achievement> achievements;
    private List<AchievementGroupReward> achievementGroupRewards;
    /// <summary>
    /// For each ExperimentalConfig field, ConfigData position N holds the table read from the sheet
    /// with variant N; the Populate methods throw when a sheet arrives out of that order.
    /// </summary>
    private ExperimentalConfig<List<Level>> levelVariants;
    private ExperimentalConfig<List<MachineLevel>> machineLevelVariants;
    private ExperimentalConfig<List<MachineBet>> machineBetVariants;
    /// <summary>
    /// Null until a "WheelRewards" sheet is read; it is not variant-aware, so each such sheet
    /// replaces the whole list.
    /// </summary>
    private List<WheelReward> wheelRewards;
    private ExperimentalConfig<List<WheelRewardPayout>> wheelRewardPayoutVariants;
    private ExperimentalConfig<List<WheelFTUEConfig>> wheelFTUEVariants;

    /// <summary>
    /// Set true only after every sheet has been processed without throwing.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// Active starting-bet text, overwritten from StartingBet0 or StartingBet1 by SetGameProperties
    /// and read by DefaultMinBet.
    /// </summary>
    private string startingBet;
    private string startingBet1;
    private string startingBet0;

    /// <summary>
    /// CalculateLuck reads LFBM1 as the multiplier of the bet-to-credits ratio and LFBA1 as the
    /// value added to it; SetGameProperties does not copy either pair.
    /// </summary>
    private double lFBM0;
    private double lFBA0;
    private double lFBM1;
    private double lFBA1;

    /// <summary>
    /// Active managed set that callers read. SetGameProperties overwrites all of its values at once
    /// from the suffix-1 or suffix-0 set below.
    /// </summary>
    private int configVersion;
    private double managedAnyWinThreshold;
    private double managedBigWinThreshold;
    private double managedBonusThreshold;
    private double managedFreeSpinThreshold;

    private double managedDownIncrement;
    private double managedNeutralIncrement;
    private double managedUpIncrement;
    private double managedGraceDays;

    private double managedUpperBandThreshold;
    private double managedLowerBandThreshold;
    private double managedUpperBandDailyBump;
    private double managedUpperBandDailyBumpTime;

    private double managedEpicWinStartValue;
    private double managedBonusStartValue;
    private double managedFreeSpinStartValue;

    /// <summary>
    /// Suffix-1 set, copied into the active set only when SetGameProperties gets variant 1.
    /// </summary>
    private int configVersion1;
    private double managedAnyWinThreshold1;
    private double managedBigWinThreshold1;
    private double managedBonusThreshold1;
    private double managedFreeSpinThreshold1;

    private double managedDownIncrement1;
    private double managedNeutralIncrement1;
    private double managedUpIncrement1;
    private double managedGraceDays1;

    private double managedUpperBandThreshold1;
    private double managedLowerBandThreshold1;
    private double managedUpperBandDailyBump1;
    private double managedUpperBandDailyBumpTime1;

    private double managedEpicWinStartValue1;
    private double managedBonusStartValue1;
    private double managedFreeSpinStartValue1;

    /// <summary>
    /// Suffix-0 set, copied into the active set for every variant other than 1.
    /// </summary>
    private int configVersion0;
    private double managedAnyWinThreshold0;
    private double managedBigWinThreshold0;
    private double managedBonusThreshold0;
    private double managedFreeSpinThreshold0;

    private double managedDownIncrement0;
    private double managedNeutralIncrement0;
    private double managedUpIncrement0;
    private double managedGraceDays0;

    private double managedUpperBandThreshold0;
    private double managedLowerBandThreshold0;
    private double managedUpperBandDailyBump0;
    private double managedUpperBandDailyBumpTime0;

    private double managedEpicWinStartValue0;
    private double managedBonusStartValue0;
    private double managedFreeSpinStartValue0;

    /// <summary>
    /// Private, so Instance is the only way to get an object. The variant containers and
    /// achievement lists start empty, while quests, xpPerDoober and wheelRewards stay null until
    /// their sheets load.
    /// </summary>
    private GameConfig()
    {
        Loaded = false;
        Achievements = new List<Achievement>();
        AchievementGroupRewards = new List<AchievementGroupReward>();
        LevelVariants = new ExperimentalConfig<List<Level>>();
        MachineLevelVariants = new ExperimentalConfig<List<MachineLevel>>();
        MachineBetVariants = new ExperimentalConfig<List<MachineBet>>();
        WheelRewardPayoutVariants = new ExperimentalConfig<List<WheelRewardPayout>>();
        WheelFTUEVariants = new ExperimentalConfig<List<WheelFTUEConfig>>();
    }
    
    /// <summary>
    /// The next read of Instance builds a fresh, unloaded object. References taken earlier still
    /// point at the old one, and LoadConfig must run again on the new object.
    /// </summary>
    public static void Reset()
    {
        instance = null;
    }

    public static GameConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameConfig();
            }
            return instance;
        }
    }

    public List<int> XPPerDoober
    {
        get
        {
            return xpPerDoober;
        }
    }
    public Dictionary<string, Quest> Quests {
        get { return this.quests; }
        set { this.quests = value; }
    }

    public List<Achievement> Achievements { get => achievements; private set => achievements = value; }
    public List<AchievementGroupReward> AchievementGroupRewards { get => achievementGroupRewards; private set => achievementGroupRewards = value; }
    /// <summary>
    /// Returns whatever LevelVariants reports as current, which SetExperimentValues changes through
    /// SetVariant.
    /// </summary>
    public List<Level> Levels {
        get {
            return LevelVariants.Current;
        }
    }
    public ExperimentalConfig<List<Level>> LevelVariants { get => levelVariants; private set => levelVariants = value; }

    public List<MachineLevel> MachineLevels {
        get {
            return MachineLevelVariants.Current;
        }
    }
    public ExperimentalConfig<List<MachineLevel>> MachineLevelVariants { get => machineLevelVariants; private set => machineLevelVariants = value; }
    
    public List<MachineBet> MachineBets {
        get
        {
            return MachineBetVariants.Current;
        }
    }
    public ExperimentalConfig<List<MachineBet>> MachineBetVariants { get => machineBetVariants; private set => machineBetVariants = value; }
    
    public List<WheelReward> WheelRewards { get => wheelRewards; private set => wheelRewards = value; }

    public List<WheelRewardPayout> WheelRewardPayouts {
        get {
            return WheelRewardPayoutVariants.Current;
        }
    }
    public ExperimentalConfig<List<WheelRewardPayout>> WheelRewardPayoutVariants { get => wheelRewardPayoutVariants; private set => wheelRewardPayoutVariants = value; }

    public List<WheelFTUEConfig> WheelFTUE {
        get {
            return WheelFTUEVariants.Current;
        }
    }
    public ExperimentalConfig<List<WheelFTUEConfig>> WheelFTUEVariants { get => wheelFTUEVariants; private set => wheelFTUEVariants = value; }

    /// <summary>
    /// Publicly settable, so it reflects whoever set it last and not only a finished LoadConfig.
    /// </summary>
    public bool Loaded { get => loaded; set => loaded = value; }

    public string StartingBet { get => startingBet; set => startingBet = value; }
    public string StartingBet1 { get => startingBet1; set => startingBet1 = value; }
    public string StartingBet0 { get => startingBet0; set => startingBet0 = value; }

    public double LFBM0 { get => lFBM0; set => lFBM0 = value; }
    public double LFBA0 { get => lFBA0; set => lFBA0 = value; }
    public double LFBM1 { get => lFBM1; set => lFBM1 = value; }
    public double LFBA1 { get => lFBA1; set => lFBA1 = value; }

    public int ConfigVersion { get => configVersion; set => configVersion = value; }
    public double ManagedAnyWinThreshold { get => managedAnyWinThreshold; set => managedAnyWinThreshold = value; }
    public double ManagedBigWinThreshold { get => managedBigWinThreshold; set => managedBigWinThreshold = value; }
    public double ManagedBonusThreshold { get => managedBonusThreshold; set => managedBonusThreshold = value; }
    public double ManagedFreeSpinThreshold { get => managedFreeSpinThreshold; set => managedFreeSpinThreshold = value; }
    public double ManagedDownIncrement { get => managedDownIncrement; set => managedDownIncrement = value; }
    public double ManagedNeutralIncrement { get => managedNeutralIncrement; set => managedNeutralIncrement = value; }
    public double ManagedUpIncrement { get => managedUpIncrement; set => managedUpIncrement = value; }
    public double ManagedGraceDays { get => managedGraceDays; set => managedGraceDays = value; }
    public double ManagedUpperBandThreshold { get => managedUpperBandThreshold; set => managedUpperBandThreshold = value; }
    public double ManagedLowerBandThreshold { get => managedLowerBandThreshold; set => managedLowerBandThreshold = value; }
    public double ManagedUpperBandDailyBump { get => managedUpperBandDailyBump; set => managedUpperBandDailyBump = value; }
    public double ManagedUpperBandDailyBumpTime { get => managedUpperBandDailyBumpTime; set => managedUpperBandDailyBumpTime = value; }
    public double ManagedEpicWinStartValue { get => managedEpicWinStartValue; set => managedEpicWinStartValue = value; }
    public double ManagedBonusStartValue { get => managedBonusStartValue; set => managedBonusStartValue = value; }
    public double ManagedFreeSpinStartValue { get => managedFreeSpinStartValue; set => managedFreeSpinStartValue = value; }
    public int ConfigVersion1 { get => configVersion1; set => configVersion1 = value; }
    public double ManagedAnyWinThreshold1 { get => managedAnyWinThreshold1; set => managedAnyWinThreshold1 = value; }
    public double ManagedBigWinThreshold1 { get => managedBigWinThreshold1; set => managedBigWinThreshold1 = value; }
    public double ManagedBonusThreshold1 { get => managedBonusThreshold1; set => managedBonusThreshold1 = value; }
    public double ManagedFreeSpinThreshold1 { get => managedFreeSpinThreshold1; set => managedFreeSpinThreshold1 = value; }
    public double ManagedDownIncrement1 { get => managedDownIncrement1; set => managedDownIncrement1 = value; }
    public double ManagedNeutralIncrement1 { get => managedNeutralIncrement1; set => managedNeutralIncrement1 = value; }
    public double ManagedUpIncrement1 { get => managedUpIncrement1; set => managedUpIncrement1 = value; }
    public double ManagedGraceDays1 { get => managedGraceDays1; set => managedGraceDays1 = value; }
    public double ManagedUpperBandThreshold1 { get => managedUpperBandThreshold1; set => managedUpperBandThreshold1 = value; }
    public double ManagedLowerBandThreshold1 { get => managedLowerBandThreshold1; set => managedLowerBandThreshold1 = value; }
    public double ManagedUpperBandDailyBump1 { get => managedUpperBandDailyBump1; set => managedUpperBandDailyBump1 = value; }
    public double ManagedUpperBandDailyBumpTime1 { get => managedUpperBandDailyBumpTime1; set => managedUpperBandDailyBumpTime1 = value; }
    public double ManagedEpicWinStartValue1 { get => managedEpicWinStartValue1; set => managedEpicWinStartValue1 = value; }
    public double ManagedBonusStartValue1 { get => managedBonusStartValue1; set => managedBonusStartValue1 = value; }
    public double ManagedFreeSpinStartValue1 { get => managedFreeSpinStartValue1; set => managedFreeSpinStartValue1 = value; }
    public int ConfigVersion0 { get => configVersion0; set => configVersion0 = value; }
    public double ManagedAnyWinThreshold0 { get => managedAnyWinThreshold0; set => managedAnyWinThreshold0 = value; }
    public double ManagedBigWinThreshold0 { get => managedBigWinThreshold0; set => managedBigWinThreshold0 = value; }
    public double ManagedBonusThreshold0 { get => managedBonusThreshold0; set => managedBonusThreshold0 = value; }
    public double ManagedFreeSpinThreshold0 { get => managedFreeSpinThreshold0; set => managedFreeSpinThreshold0 = value; }
    public double ManagedDownIncrement0 { get => managedDownIncrement0; set => managedDownIncrement0 = value; }
    public double ManagedNeutralIncrement0 { get => managedNeutralIncrement0; set => managedNeutralIncrement0 = value; }
    public double ManagedUpIncrement0 { get => managedUpIncrement0; set => managedUpIncrement0 = value; }
    public double ManagedGraceDays0 { get => managedGraceDays0; set => managedGraceDays0 = value; }
    public double ManagedUpperBandThreshold0 { get => managedUpperBandThreshold0; set => managedUpperBandThreshold0 = value; }
    public double ManagedLowerBandThreshold0 { get => managedLowerBandThreshold0; set => managedLowerBandThreshold0 = value; }
    public double ManagedUpperBandDailyBump0 { get => managedUpperBandDailyBump0; set => managedUpperBandDailyBump0 = value; }
    public double ManagedUpperBandDailyBumpTime0 { get => managedUpperBandDailyBumpTime0; set => managedUpperBandDailyBumpTime0 = value; }
    public double ManagedEpicWinStartValue0 { get => managedEpicWinStartValue0; set => managedEpicWinStartValue0 = value; }
    public double ManagedBonusStartValue0 { get => managedBonusStartValue0; set => managedBonusStartValue0 = value; }
    public double ManagedFreeSpinStartValue0 { get => managedFreeSpinStartValue0; set => managedFreeSpinStartValue0 = value; }

    /// <summary>
    /// Variant 1 selects the suffix-1 set; any other value, including 0, 2 or a negative number,
    /// selects the suffix-0 set. Sixteen managed values plus StartingBet are copied, and the LFB
    /// fields are left alone.
    /// </summary>
    public void SetGameProperties(int variant)
    {
        if(variant == 1){
            ConfigVersion = ConfigVersion1;
            ManagedAnyWinThreshold = ManagedAnyWinThreshold1;
            ManagedBigWinThreshold = ManagedBigWinThreshold1;
            ManagedBonusThreshold = ManagedBonusThreshold1;
            ManagedFreeSpinThreshold = ManagedFreeSpinThreshold1;
            ManagedDownIncrement = ManagedDownIncrement1;
            ManagedNeutralIncrement = ManagedNeutralIncrement1;
            ManagedUpIncrement = ManagedUpIncrement1;
            ManagedGraceDays = ManagedGraceDays1;
            ManagedUpperBandThreshold = ManagedUpperBandThreshold1;
            ManagedLowerBandThreshold = ManagedLowerBandThreshold1;
            ManagedUpperBandDailyBump = ManagedUpperBandDailyBump1;
            ManagedUpperBandDailyBumpTime = ManagedUpperBandDailyBumpTime1;
            ManagedEpicWinStartValue = ManagedEpicWinStartValue1;
            ManagedBonusStartValue = ManagedBonusStartValue1;
            ManagedFreeSpinStartValue = ManagedFreeSpinStartValue1;
            StartingBet = StartingBet1;
        }
        else {
            ConfigVersion = ConfigVersion0;
            ManagedAnyWinThreshold = ManagedAnyWinThreshold0;
            ManagedBigWinThreshold = ManagedBigWinThreshold0;
            ManagedBonusThreshold = ManagedBonusThreshold0;
            ManagedFreeSpinThreshold = ManagedFreeSpinThreshold0;
            ManagedDownIncrement = ManagedDownIncrement0;
            ManagedNeutralIncrement = ManagedNeutralIncrement0;
            ManagedUpIncrement = ManagedUpIncrement0;
            ManagedGraceDays = ManagedGraceDays0;
            ManagedUpperBandThreshold = ManagedUpperBandThreshold0;
            ManagedLowerBandThreshold = ManagedLowerBandThreshold0;
            ManagedUpperBandDailyBump = ManagedUpperBandDailyBump0;
            ManagedUpperBandDailyBumpTime = ManagedUpperBandDailyBumpTime0;
            ManagedEpicWinStartValue = ManagedEpicWinStartValue0;
            ManagedBonusStartValue = ManagedBonusStartValue0;
            ManagedFreeSpinStartValue = ManagedFreeSpinStartValue0;
            StartingBet = StartingBet0;
        }
    }

    /// <summary>
    /// Handles each sheet once, in workbook order; the do/while handles the first sheet before
    /// NextResult moves on. Sheets whose names match no case are ignored. Variant tables and the
    /// achievement lists are appended to, so running this twice on one object fails the order
    /// checks (a second "Levels" sheet sees a count of 1 where it expects 0). Call Reset before
    /// reloading.
    /// </summary>
    public void LoadConfig(Stream fileStream)
    {
        using (Excel.IExcelDataReader excelReader = Excel.ExcelReaderFactory.CreateBinaryReader(fileStream))
        {
            do
            {
                string name = excelReader.Name;
                // The digit comes from the last character only, for example "Levels1" gives
                // variant 1 and "Levels12" gives variant 2.
                int variant = TryParseSheetVariant(excelReader.Name);
                // "Game2" is matched by its full name, and its parsed 2 is never used. A name
                // ending in "0", such as "Levels0", yields variant 0 and keeps its full name, so
                // it matches no case and is skipped; a two-digit suffix leaves a name like
                // "Levels1" that also matches nothing.
                if (variant != 0 && name != "Game2")
                {
                    // if we don't have a variant of 0, then the sheets have a number appended, like Levels1, MachineLevels1
                    name = name.Substring(0, name.Length - 1);
                }

                switch (name)
                {
                    case "Game":
                        // The "Game" sheet fills variant 0 and then applies it at once, so the
                        // active managed values and StartingBet are set even if
                        // SetExperimentValues is never called.
                        PopulateMultiVariantMachineConfig(excelReader, 0);
                        SetGameProperties(0);
                        break;
                    case "Game2":
                        // "Game2" fills variant 1 but does not apply it; those values only become
                        // active through a later SetGameProperties(1) or SetExperimentValues(1).
                        PopulateMultiVariantMachineConfig(excelReader, 1);
                        break;
                    case "Levels":
                        PopulateLevels(excelReader, variant);
                        break;
                    case "MachineLevels":
                        PopulateMachineLevels(excelReader, variant);
                        break;
                    case "Bets":
                        PopulateBets(excelReader, variant);
                        break;
                    case "Doobers":
					    PopulateDooberTable(excelReader);
					    break;
                    case "Quests":
					    PopulateQuests(excelReader);
					    break;
                    case "Achievements":
                        PopulateAchievements(excelReader);
                        break;
                    case "AchievementGroupReward":
                        PopulateAchievementGroupRewards(excelReader);
                        break;
                    case "WheelRewards":
                        PopulateWheelRewards(excelReader);
                        break;
                    case "WheelRewardPayouts":
                        PopulateWheelRewardPayouts(excelReader, variant);
                        break;
                    case "WheelFTUE":
                        PopulateWheelFTUE(excelReader, variant);
                        break;
                    default:
                        break;
                }
            } while (excelReader.NextResult());
        }
        // Not reached when any Populate method throws, so a failed load leaves Loaded false while
        // keeping any tables already appended.
        Loaded = true;
    }

    /// <summary>
    /// A name ending in a non-digit returns 0, which also covers an explicit trailing "0". An empty
    /// name makes Substring(-1) throw ArgumentOutOfRangeException.
    /// </summary>
    int TryParseSheetVariant(string sheetName)
    {
        string variantString = sheetName.Substring(sheetName.Length - 1);

        int variant = 0;
        if (int.TryParse(variantString, out variant))
        {
            return variant;
        }

        return 0;
    }

    /// <summary>
    /// Rows with an empty first cell are skipped rather than ending the sheet, so gaps between rows
    /// are allowed. Enum.Parse is case-sensitive and throws ArgumentException for a first-column
    /// name that is not a WheelFTUEType member.
    /// </summary>
    void PopulateWheelFTUE(Excel.IExcelDataReader excelReader, int variant)
    {
        List<WheelFTUEConfig> wheelFTUE = new List<WheelFTUEConfig>();


        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            if (excelReader.IsDBNull(0))
            {
                continue;
            }

            string skin = excelReader.GetString(0);
            int attempt = excelReader.GetInt32(1);
            string result = excelReader.GetString(2);

            WheelFTUEType ftueType = (WheelFTUEType)Enum.Parse(typeof(WheelFTUEType), skin);
            wheelFTUE.Add(new WheelFTUEConfig() {
                Type = ftueType,
                Attempt = attempt,
                Result = result
            });
        }

        // For example, sheets "WheelFTUE" then "WheelFTUE1" pass (counts 0 then 1), but a
        // "WheelFTUE1" with no earlier "WheelFTUE" throws, because the count is 0 and not 1.
        if(WheelFTUEVariants.ConfigData.Count != variant) throw new InvalidProgramException("WheelFTUEVariant not in order in GameConfig");
        WheelFTUEVariants.ConfigData.Add(wheelFTUE);
        
    }

    void PopulateWheelRewards(Excel.IExcelDataReader excelReader)
    {
        // Replaces any earlier list instead of appending, so the last WheelRewards sheet read
        // wins, including one named with a digit suffix.
        WheelRewards = new List<WheelReward>();

        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            string rewardType = excelReader.GetString(0);
            // Returns at the first blank type, so every row after a blank row is ignored, unlike
            // the skip used for WheelFTUE.
            if (String.IsNullOrEmpty(rewardType)) return;

            try
            {
                WheelRewardType wheelRewardType = (WheelRewardType)Enum.Parse(typeof(WheelRewardType), rewardType);
                WheelReward wheelReward = new WheelReward()
                {
                    RewardType = wheelRewardType,
                    Chance = excelReader.GetDouble(1),
                    MaxSpins = excelReader.GetInt32(2),
                };
                WheelRewards.Add(wheelReward);
            }
            catch (ArgumentException)
            {
                // Any ArgumentException raised inside the try, not only one from Enum.Parse, is
                // reported with this reward-type message, and the first exception is not attached.
                throw new ArgumentException(string.Format("{0} is an invalid reward type in Game.bytes WheelRewards tab. See WheelRewardType enum.", rewardType) );
            }        

        }
    }


    /// <summary>
    /// Every row after the header becomes a payout, with no blank-row check. Column 0 is the level,
    /// column 1 the level-up spin reward, and columns 2 to 8 are mapped in fixed order to the seven
    /// reward types in the map.
    /// </summary>
    void PopulateWheelRewardPayouts(Excel.IExcelDataReader excelReader, int variant)
    {
        List<WheelRewardPayout> wheelRewardPayouts = new List<WheelRewardPayout>();

        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {

            WheelRewardPayout payout = new WheelRewardPayout() {
                Level = excelReader.GetInt32(0),
                LevelUpSpinReward = excelReader.GetDouble(1),
                RewardMap = new Dictionary<WheelRewardType, double>()
                {
                    {WheelRewardType.SmallCredit, excelReader.GetDouble(2)},
                    {WheelRewardType.MediumCredit, excelReader.GetDouble(3)},
                    {WheelRewardType.LargeCredit, excelReader.GetDouble(4)},
                    {WheelRewardType.MassiveCredit, excelReader.GetDouble(5)},
                    {WheelRewardType.PlayerXP, excelReader.GetDouble(6)},
                    {WheelRewardType.PlayerXP2, excelReader.GetDouble(7)},
                    {WheelRewardType.FreeSpin, excelReader.GetDouble(8)}
                }
            };

            wheelRewardPayouts.Add(payout);
        }
    
        if(WheelRewardPayoutVariants.ConfigData.Count != variant) throw new InvalidProgramException("WheelRewardPayout Variant not in order in GameConfig");
        WheelRewardPayoutVariants.ConfigData.Add(wheelRewardPayouts);


    }
    
    #region Levels
    /// <summary>
    /// Column layout is level in column 0, then four-wide blocks of required XP (1–4), level-up
    /// credits (5–8), level-up spins (9–12) and daily bonus credits (13–16). GetMachineLevelForXP
    /// picks within RequiredXP by rarity minus one.
    /// </summary>
    void PopulateMachineLevels(Excel.IExcelDataReader excelReader, int variant)
    {
        List<MachineLevel> machineLevels = new List<MachineLevel>();

        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            MachineLevel machineLevel = new MachineLevel()
            {
                Level = excelReader.GetInt32(0),
                RequiredXP = ReadArray(excelReader, 1, 4),
                LevelUpCreditReward = ReadArray(excelReader, 5, 4),
                LevelUpSpinReward = ReadArray(excelReader, 9, 4),
                DailyBonusCreditReward = ReadArray(excelReader, 13, 4),
            };

            machineLevels.Add(machineLevel);
        }

        if(MachineLevelVariants.ConfigData.Count != variant) throw new InvalidProgramException("MachineLevel Variant not in order in GameConfig");
        MachineLevelVariants.ConfigData.Add(machineLevels);
    }

    /// <summary>
    /// Reads count adjacent cells starting at index, for example index 9 and count 4 read columns
    /// 9, 10, 11 and 12.
    /// </summary>
    double[] ReadArray(Excel.IExcelDataReader excelReader, int index, int count)
    {
        double[] ret = new double[count];
        for (int i = 0; i < count; i++)
        {
            ret[i] = excelReader.GetDouble(index + i);
        }
        return ret;
    }
    
    /// <summary>
    /// Appends to the list created in the constructor. There is no blank-row check, so every row
    /// after the header must carry all four cells.
    /// </summary>
    void PopulateAchievementGroupRewards(Excel.IExcelDataReader excelReader)
    {
        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            AchievementGroupReward achievement = new AchievementGroupReward()
                { 
                    Group = excelReader.GetInt32(0),
                    Type = excelReader.GetString(1),
                    Amount = excelReader.GetInt32(2),
                    RewardText = excelReader.GetString(3)
                };
            AchievementGroupRewards.Add(achievement);
        }
    }

    /// <summary>
    /// All nine cells are read before the Id check, so a row with an empty Id must still hold
    /// readable values in the other columns before it is dropped.
    /// </summary>
    void PopulateAchievements(Excel.IExcelDataReader excelReader)
    {
        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            Achievement achievement = new Achievement()
            { 
                Id = excelReader.GetString(0), 
                Group = excelReader.GetInt32(1),
                Title = excelReader.GetString(2), 
                Icon = excelReader.GetString(3),
                Description = excelReader.GetString(4),
                Action = excelReader.GetString(5),
                Count = excelReader.GetInt32(6),
                Target = excelReader.GetString(7),
                CreditReward = excelReader.GetInt32(8)
            };
            
            if(!String.IsNullOrEmpty(achievement.Id)) Achievements.Add(achievement);
        }
    }

    /// <summary>
    /// Only LevelVariants is switched here; machine levels, bets, wheel payouts and wheel FTUE keep
    /// whatever their containers report as current. The managed values follow SetGameProperties, so
    /// 1 selects set 1 and anything else selects set 0.
    /// </summary>
    public void SetExperimentValues(int economyExperiment)
    {
        LevelVariants.SetVariant(economyExperiment);
        SetGameProperties(economyExperiment);
    }

    void PopulateLevels(Excel.IExcelDataReader excelReader, int variant) 
    {
        List<Level> levels = new List<Level>();

        //Skip the column header
        excelReader.Read();
		
		// Read must run before GetInt32 so the new row is current. The loop ends at the first row
		// whose level number is 0 or less, which drops that row and everything after it.
		while(excelReader.Read() && excelReader.GetInt32(0) > 0)
		{
			Level level = new Level () 
			{
				LevelNum = excelReader.GetInt32(0),
				RequiredExp = excelReader.GetDouble(1),
				ExpSpinMultiplier = excelReader.GetDouble(2),
				CreditGrant = excelReader.GetDouble(3),
				DailyBonus = excelReader.GetDouble(4),
				DialogType = excelReader.GetString(5),
				WinPointsGrant = excelReader.GetDouble(6),
                LevelLuckFactor = excelReader.GetDouble(7),
                LevelLuckFactor1 = excelReader.GetDouble(8),
                LowBalanceThreshold0 = excelReader.GetDouble(9),
                LowBalanceThreshold1 = excelReader.GetDouble(10),
                LowBalanceThreshold2 = excelReader.GetDouble(11),
                WinPointsOnCollect = excelReader.GetDouble(12),
                QuestSmallReward = excelReader.GetDouble(13),
                QuestMediumReward = excelReader.GetDouble(14),
                QuestLargeReward = excelReader.GetDouble(15),
                ExpMultiplier0 = excelReader.GetDouble(16),
                ExpMultiplier1 = excelReader.GetDouble(17),
                ExpMultiplier2 = excelReader.GetDouble(18),
                ExpMultiplier3 = excelReader.GetDouble(19)
			};

            // The FieldCount test runs first so sheets with only 20 columns never touch column 20.
            // When column 20 is filled, columns 21 and 22 must be too; otherwise the three band
            // values keep their Level defaults.
            if(excelReader.FieldCount > 20 && !excelReader.IsDBNull(20)){
                level.LowerBand = excelReader.GetDouble(20);
                level.UpperBand = excelReader.GetDouble(21);
                level.UpperBandOuter = excelReader.GetDouble(22);
                
            }
            levels.Add(level);
        }
        if(LevelVariants.ConfigData.Count != variant) throw new InvalidProgramException("Level Variant not in order in GameConfig: got " + LevelVariants.ConfigData.Count + " instead of " + variant);
        LevelVariants.ConfigData.Add(levels);
    }

    void PopulateQuests (Excel.IExcelDataReader excelReader) {
        // Replaces the whole dictionary, so the last Quests sheet read wins.
        this.Quests = new Dictionary<string, Quest> ();

        //Skip the column header
        excelReader.Read();

        while (excelReader.Read()) {
            if (!String.IsNullOrEmpty (excelReader.GetString (0))) {
                Quest quest = new Quest () {
                    Name = excelReader.GetString(0),
                    Title = excelReader.GetString(1),
                    Description = excelReader.GetString(2),
                    ResourceTarget = excelReader.GetDouble(3),
                    TrackedResource = excelReader.GetString(4),
                    ClearedResourceOnComplete = excelReader.GetString(5),
                    RewardCredits = excelReader.GetDouble(6),
                    RewardExpSize = excelReader.GetString(7),
                    AllOrNothing = excelReader.GetBoolean(8)
                };
                // Indexing instead of Add means a repeated quest name overwrites the earlier row
                // and does not throw.
                this.Quests [quest.Name] = quest;
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown name, but Quests must already be loaded, since it is null before
    /// the Quests sheet is read.
    /// </summary>
    public Quest GetQuest (string questName) {
        if (Quests.ContainsKey (questName)) {
            return Quests [questName];
        } else {
            return null;
        }
    }
    #endregion

    #region Bets
    /// <summary>
    /// The header row names one MachineBet per column from 1 onward, and each later row gives a
    /// minimum level in column 0 and one amount per column. For example, rows (1, 100), (5, 100),
    /// (5, 250) under "Default" give bets 100 from level 1 and 250 from level 5.
    /// </summary>
    void PopulateBets(Excel.IExcelDataReader excelReader, int variant)
    {
        //Skip the column header
        
        excelReader.Read();
        List<MachineBet> machineBets = new List<MachineBet>();
        
        // The reader is still on the header row here, so these GetString calls read column titles
        // and not bet amounts.
        for (int i = 1; i < excelReader.FieldCount; i++)
        {
            machineBets.Add(new MachineBet()
            {
                Name = excelReader.GetString(i),
                Bets = new List<Bet>()
            });
        }
        
        // Declared outside the loop and captured by the Find lambda; Find runs right away, so the
        // lambda always compares against the bet just built.
        Bet nextBet = null;

        while (excelReader.Read())
        {
            //first column is the level, the rest is the bets
            for (int i = 1; i < excelReader.FieldCount; i++)
            {
                nextBet = new Bet()
                { 
                    BetAmount = excelReader.GetDouble(i),
                    MinLevel = excelReader.GetInt32(0)
                };
                
                // Zero or negative amounts mark an empty cell for that column at this level and
                // add nothing.
                if(nextBet.BetAmount <= 0) continue;
                
                // Exact double equality keeps only the first row that lists an amount, so an
                // amount's lowest listed level is its MinLevel, provided rows are ordered by
                // rising level.
                if (machineBets[i - 1].Bets.Find(b => b.BetAmount == nextBet.BetAmount) == null)
                {
                    machineBets[i-1].Bets.Add(nextBet);
                }
            }
        }
        
        if (MachineBetVariants.ConfigData.Count != variant) throw new InvalidProgramException("MachineBet Variant not in order in GameConfig");
        MachineBetVariants.ConfigData.Add(machineBets);
    }
    public List<Bet> GetBetsForLevel(int level, string column = "Default")
    {
        // Only the named column, "Default" unless a machine names its own, feeds this list. If that
        // column is missing, the result is an empty list rather than null.
        MachineBet machineBet = this.MachineBets.Find(m => m.Name == column);
        if (machineBet != null)
        {
            // FindAll returns a new list, so sorting it ascending by amount never reorders the
            // stored Bets. With the example above, level 3 yields [100] and level 5 yields [100,
            // 250].
            List<Bet> bets = machineBet.Bets.FindAll(b => b.MinLevel <= level);
            bets.Sort((a, b) => a.BetAmount.CompareTo(b.BetAmount));
            return bets;
        }
        else
        {
            return new List<Bet>();
        }
    }
    #endregion
    
    /// <summary>
    /// Returns the last level whose next entry still needs more XP than given. With thresholds 0,
    /// 100, 300 for the rarity, xp 150 stops at i = 2 and returns entry 1, and xp 500 returns the
    /// last entry. Entry 0's threshold is never checked, so xp below entry 1's threshold returns
    /// entry 0. Rarity below 1 is raised to 1, but there is no upper limit, so rarity must not
    /// exceed the four RequiredXP entries. An empty table makes Last throw.
    /// </summary>
    public MachineLevel GetMachineLevelForXP(double xp, int rarity)
    {
        if (rarity < 1) rarity = 1;
        
        for (int i = 1; i < MachineLevels.Count; i++)
        {
            if (xp < MachineLevels[i].RequiredXP[rarity-1])
                return MachineLevels[i-1];
        }
        return MachineLevels.Last();
    }

    /// <summary>
    /// Groups 1 to 9 are tried in order, and only the first group with any active achievement is
    /// returned. Groups 0 and 10 or higher are never considered, and the result is empty when no
    /// group has one.
    /// </summary>
    public List<Achievement> GetActiveAchievements(User user) {
        List<Achievement> ret = new List<Achievement>();
        for (int i = 1; i < 10; i++) {
            ret.AddRange(GetActiveAchievements(user, i));
            if(ret.Count > 0) {
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// An achievement counts as active when the user has no resource under its completion key and
    /// the count under its resource key is still below the achievement's Count.
    /// </summary>
    public IEnumerable<Achievement> GetActiveAchievements(User user, int groupId) {
        List<Achievement> ret = new List<Achievement>();
        var achievements = Achievements.Where(a => a.Group == groupId).ToArray();
        if(achievements == null || achievements.Length == 0) return ret;

        foreach (var a in achievements)
        {
            if (!user.Resources.ContainsKey(a.GetCompletionKey()) && user.GetResource(a.GetResourceKey()).Count < a.Count) ret.Add(a);
        }
        return ret;
    }

    /// <summary>
    /// A linear scan that assumes Levels rise by RequiredExp and stops at the first level needing
    /// more than exp. With RequiredExp 0, 100, 300 and exp 150, the current level needs 100 and the
    /// next needs 300, so Percent = 50 / 200 = 0.25. At the top level Percent is 0, and exp below
    /// the first level's requirement gives a null Level with Percent 0. It reads through Instance,
    /// not this object.
    /// </summary>
    public LevelWithPercentage CalculateLevelForExp(double exp) {
        Level nextLevel = null;
        Level curLevel = null;
        for (int i = 0; i < GameConfig.Instance.Levels.Count; i++) {
            if (exp >= GameConfig.Instance.Levels [i].RequiredExp) {
                curLevel = GameConfig.Instance.Levels [i];
                if (i + 1 < GameConfig.Instance.Levels.Count) {
                    nextLevel = GameConfig.Instance.Levels [i + 1];
                } else {
                    nextLevel = null;
                }
            } else {
                break;
            }
        }

        float percent = 0f;

        if (nextLevel != null) {
            percent =(float) ((exp - curLevel.RequiredExp) / (nextLevel.RequiredExp - curLevel.RequiredExp));
        }

        return new LevelWithPercentage() {
            Level = curLevel,
            Percent = percent
        };
    }

    public double CalculateLuck(User user, int variant) {

        // The user's current level factor is the base, and it is dropped to 0 when no level
        // numbered one higher exists.
        double baseLuck = user.Level.LevelLuckFactor;

        Level nextLevel = Levels.Find(l => l.LevelNum == user.Level.LevelNum + 1);
        if (nextLevel == null) {
            // At Level cap
            baseLuck = 0.0;
        }

        double diffLuck = 0.0;
        // Variants 0 and 1 both use LowBalanceThreshold1 and the LFBM1/LFBA1 pair. For example,
        // bet 50, credits 500, LFBM1 2 and LFBA1 0.1 give 0.1 × 2 + 0.1 = 0.3. Any other variant
        // gives no low-balance term.
        if(variant == 1 || variant == 0){
            if (user.Credits < user.Level.LowBalanceThreshold1) {
                diffLuck = user.BetAmount / user.Credits * LFBM1 + LFBA1;
            }
        }
        else{
            diffLuck = 0.0;
        }

        // Clamps the low-balance term to 0..1 before taking the larger of it and the base luck.
        // For example, a base of 0.2 and a term of 0.3 return 0.3, and a variant with no term
        // returns the base unchanged.
        diffLuck = Math.Min(diffLuck, 1.0);
        diffLuck = Math.Max(diffLuck, 0.0);
        return Math.Max(baseLuck, diffLuck);
    }

    /// <summary>
    /// Assumes Levels is ordered so the last entry is the highest; an empty list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public Level HighestLevel() {
        return Levels [Levels.Count - 1];
    }

    #region XPDoobers

    /// <summary>
    /// Replaces the table on each Doobers sheet. Column 0 is not read, so a row's position decides
    /// its level index: the first data row lands at index 1, behind the seeded 1 at index 0.
    /// </summary>
    void PopulateDooberTable(Excel.IExcelDataReader excelReader)
    {
        xpPerDoober = new List<int>();

        xpPerDoober.Add(1);

        //Skip the column header
        excelReader.Read();

        while (excelReader.Read())
        {
            xpPerDoober.Add(excelReader.GetInt32(1));
        }
    }

    /// <summary>
    /// Divides the experience by the level's entry, using the last entry for levels past the table,
    /// and never returns fewer than 4. For example, with entries [1, 10, 20], level 5 and exp 130
    /// use divisor 20 and return 6, while level 2 and exp 50 give 2, which is raised to 4. A
    /// negative level throws. A zero entry makes the quotient infinite or NaN, which makes
    /// Convert.ToInt32 throw OverflowException.
    /// </summary>
    public int NumberOfXpDoobers(int level, double expAmount)
    {
        if (xpPerDoober == null) return 4;

        int div;
        if (level >= xpPerDoober.Count)
        {
            div = xpPerDoober[xpPerDoober.Count - 1];
        }
        else
        {
            div = xpPerDoober[level];
        }

        int clusters = Convert.ToInt32(Math.Floor(expAmount / div));

        if (clusters < 4) clusters = 4;

        return clusters;
    }
    #endregion

    /// <summary>
    /// Static and separate from the singleton. It looks only at a sheet named exactly "Game",
    /// returns column 1 of the first row whose column 0 reads "ConfigVersion", and returns -1 when
    /// there is no such row or sheet; the using block disposes the reader on the early return too.
    /// </summary>
    public static int FindVersionNumber(Stream fileStream)
    {
        using (Excel.IExcelDataReader excelReader = Excel.ExcelReaderFactory.CreateBinaryReader(fileStream))
        {
            do
            {
                if (excelReader.Name == "Game")
                {
                    while (excelReader.Read())
                    {
                        if (excelReader.GetString(0) == "ConfigVersion")
                        {
                            return excelReader.GetInt32(1);
                        }
                    }
                    
                }
            } while (excelReader.NextResult());
        }
        return -1;
    }

    public static string GetMachineXPResourceKey(BundleDescription bundle)
    {
        return GetMachineXPResourceKey(bundle.Name);
    }

    internal static string GetMachineXPResourceKey(string machineName)
    {
        // Builds the resource key from the machine name, so two bundles with the same Name share
        // one XP record.
        return "MachineXP_" + machineName;
    }

    /// <summary>
    /// A stored resource count always wins. Without one, a machine that starts unlocked reports 1
    /// and any other machine reports 0.
    /// </summary>
    public static double GetMachineXP(BundleDescription bundle, User user)
    {
        string resourceKey = GetMachineXPResourceKey(bundle);
        if (user.Resources.ContainsKey(resourceKey)) return user.GetResource(resourceKey).Count;
        else if (bundle.StartUnlocked) return 1;

        return 0;
    }

    /// <summary>
    /// True only when StartingBet reads "min" in any letter case; null or empty text gives false.
    /// </summary>
    public bool DefaultMinBet()
    {
        if (String.IsNullOrEmpty(StartingBet)) {
            return false;
        } else {
            return StartingBet.ToLower() == "min";
        }
    }
}
}
