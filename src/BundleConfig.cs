/*
 * Builds the game's runtime configuration from a binary .xls workbook, routing each worksheet by
 * name to a parser that turns its rows into bundles, lobbies, high-roller entries, experiments,
 * gifts, cross-promotions, ad throttles and ad placements. Every parser skips the sheet's first
 * row as a header and then reads cells by fixed column index. Platform-specific promotions and ad
 * placements are kept in per-platform maps and served through getters that return an empty list
 * when a platform was never loaded. The cross-promotion helpers read and write per-user click
 * counts and first-view dates, so the eligibility check depends on the register methods having
 * been called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Excel;

namespace Engine
{
  public class BundleConfig : BaseConfig
  {
    private List<BundleDescription> mBundles;
    private List<BundleDescription> mBundles2;

    private List<HighRollerConfig> mHighRollerConfigs;
    private List<LobbyConfig> mLobbies;
    private Dictionary<string, int> mExperimentOverrides;
    private List<Experiment> mExperiments;
    private Dictionary<string, Resource> mGifts;
    private List<AdThrottle> mAdThrottles;

    public enum PromoPlatform
    {
      IOS,
      Android,
      Amazon,
      Web
    };
    /// <summary>
    /// Filled per platform by the CrossPromote sheets; a later sheet for the same platform replaces
    /// the earlier list.
    /// </summary>
    private Dictionary<PromoPlatform, List<CrossPromotion>> mPlatformPromoMap = new Dictionary<PromoPlatform, List<CrossPromotion>>();
    /// <summary>
    /// Only the IOS, Android and Amazon ad placement sheets are parsed, so Web always falls back to
    /// an empty list in GetAdPlacements.
    /// </summary>
    private Dictionary<PromoPlatform, List<AdPlacement>> mAdPlacementMap = new Dictionary<PromoPlatform, List<AdPlacement>>();
    
    private int mLobbyCardsVersion;
    private int mConfigVersion;


    public BundleConfig() 
    {
      // These two lists must exist before parsing because the HighRoller and Lobbies parsers
      // append to them instead of creating new lists.
      Lobbies = new List<LobbyConfig>();
      HighRollerConfigs = new List<HighRollerConfig>();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the appended-to lists exist. Each pass of the
    /// loop handles the reader's current sheet, and NextResult moves on to the next one. Sheets
    /// with unrecognised names are ignored, and properties whose sheet is absent keep their default
    /// values.
    /// </summary>
    public BundleConfig(Stream fileStream) : this()
    {
      // Reading from a binary Excel file ('97-2003 format; *.xls)
      using (IExcelDataReader excelReader = ExcelReaderFactory.CreateBinaryReader(fileStream))
      {
        do
        {
          switch(excelReader.Name) {
            case "Bundles":
              Bundles = PopulateBundles(excelReader);
              break;
            case "Bundles2":
              Bundles2 = PopulateBundles(excelReader);
              break;
            case "HighRoller":
              PopulateHighRollerConfig(excelReader);
              break;
            case "Lobbies":
              PopulateLobbyConfig(excelReader);
              break;
            case "Config":
              PopulateMachineConfig(excelReader);
              break;
            case "ExperimentSettings":
              PopulateExperimentOverrides(excelReader);
              break;
            case "Gifts":
              PopulateGifts(excelReader);
              break;
            case "CrossPromoteIOS":
              PopulateCrossPromote(excelReader, PromoPlatform.IOS);
              break;
            case "CrossPromoteAndroid":
              PopulateCrossPromote(excelReader, PromoPlatform.Android);
              break;
            case "CrossPromoteAmazon":
              PopulateCrossPromote(excelReader, PromoPlatform.Amazon);
              break;
            case "CrossPromoteWeb":
              PopulateCrossPromote(excelReader, PromoPlatform.Web);
              break;            
            case "AdThrottles":
              PopulateAdThrottles(excelReader);
              break;
            case "AdPlacementsIOS":
              PopulateAdPlacements(excelReader, PromoPlatform.IOS);
              break;
            case "AdPlacementsAndroid":
              PopulateAdPlacements(excelReader, PromoPlatform.Android);
              break;
            case "AdPlacementsAmazon":
              PopulateAdPlacements(excelReader, PromoPlatform.Amazon);
              break;
          }
        } while(excelReader.NextResult());
      }
    }

    public List<BundleDescription> Bundles
    {
      get { return mBundles; }
      set { mBundles = value; }
    }

    public List<BundleDescription> Bundles2
    {
      get { return mBundles2; }
      set { mBundles2 = value; }
    }

    public List<HighRollerConfig> HighRollerConfigs
    {
      get { return mHighRollerConfigs; }
      set { mHighRollerConfigs = value; }
    }

    public List<LobbyConfig> Lobbies
    {
      get { return mLobbies; }
      set { mLobbies = value; }
    }

    public Dictionary<string, int> ExperimentOverrides
    {
      get { return mExperimentOverrides; }
      set { mExperimentOverrides = value; }
    }

    public List<Experiment> Experiments
    {
      get { return mExperiments; }
      set { mExperiments = value; }
    }

    public Dictionary<string, Resource> Gifts
    {
      get { return mGifts; }
      set { mGifts = value; }
    }

    public List<AdThrottle> AdThrottles
    {
      get { return mAdThrottles; }
      set { mAdThrottles = value; }
    }

    public int LobbyCardsVersion
    {
      get { return mLobbyCardsVersion; }
      set { mLobbyCardsVersion = value; }
    }

    public int ConfigVersion
    {
      get { return mConfigVersion; }
      set { mConfigVersion = value; }
    }

    /// <summary>
    /// Columns 0 to 6 hold the placement's fixed fields, and every column from 7 to the end of the
    /// row holds a network name. Empty cells are skipped, so a row with "A", "" and "B" in columns
    /// 7 to 9 yields the networks ["A", "B"].
    /// </summary>
    private void PopulateAdPlacements(IExcelDataReader excelReader, PromoPlatform platform)
    {
      List<AdPlacement> placements = new List<AdPlacement>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        List<string> networks = new List<string>();
        for (int i=7; i < excelReader.FieldCount; ++i) {
          if (!string.IsNullOrEmpty(excelReader.GetString(i))) {
            networks.Add(excelReader.GetString(i));
          }
        }
        AdPlacement placement = new AdPlacement() {
          Name = excelReader.GetString(0),
          ShowToPayers = excelReader.GetBoolean(1),
          UseNetworkThrottle = excelReader.GetBoolean(2),
          IsActive = excelReader.GetBoolean(3),
          IsSale = excelReader.GetBoolean(4),
          Group = excelReader.GetString(5),
          SaleCheck = excelReader.GetString(6),
          Networks = networks
        };
          
        placements.Add(placement);
      }
      mAdPlacementMap[platform] = placements;
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, so changes made by a caller show up in
    /// later calls. A platform that was never loaded gets a new empty list.
    /// </summary>
    public List<AdPlacement> GetAdPlacements(PromoPlatform platform) 
    {
      List<AdPlacement> placements = null;
      mAdPlacementMap.TryGetValue(platform, out placements);
      if (placements == null) placements = new List<AdPlacement>();
      return placements;
    }

    /// <summary>
    /// Replaces any earlier throttle list. Column 1 is read as an integer throttle time for the
    /// name in column 0.
    /// </summary>
    private void PopulateAdThrottles(IExcelDataReader excelReader)
    {
      AdThrottles = new List<AdThrottle>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        AdThrottles.Add(new AdThrottle{
          Name = excelReader.GetString(0),
          ThrottleTime = excelReader.GetInt32(1)
        });
      }
    }

    /// <summary>
    /// Columns 4 to 6 must hold integers. The resulting list replaces whatever was stored for this
    /// platform.
    /// </summary>
    private void PopulateCrossPromote(IExcelDataReader excelReader, PromoPlatform platform)
    {
      List<CrossPromotion> Promotions = new List<CrossPromotion>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        CrossPromotion Promotion = new CrossPromotion() {
          ID = excelReader.GetString(0),
          Placement = excelReader.GetString(1),
          ImageURL = excelReader.GetString(2),
          LinkURL = excelReader.GetString(3),
          Priority = excelReader.GetInt32(4),
          ClickLimit = excelReader.GetInt32(5),
          TimeLimit = excelReader.GetInt32(6)
        };
        Promotions.Add(Promotion);
      }
      mPlatformPromoMap[platform] = Promotions;
    }

    /// <summary>
    /// Same fallback as GetAdPlacements: the stored list is returned when present, and a new empty
    /// list otherwise.
    /// </summary>
    public List<CrossPromotion> GetCrossPromotions(PromoPlatform platform) {
      List<CrossPromotion> result = null;
      mPlatformPromoMap.TryGetValue(platform, out result);
      if (result == null) result = new List<CrossPromotion>();
      return result;
    }

    // Return the eligible cross promotion with the lowest priority value
    public CrossPromotion GetCrossPromotion(User user, string Placement, PromoPlatform platform)
    {
      // A promotion is eligible when its placement matches, the user's click count for it is below
      // ClickLimit, and either it has never been viewed or less than TimeLimit minutes have passed
      // since the first recorded view. For example, with TimeLimit 60 and a first view 30 minutes
      // ago, the promotion still qualifies.
      var CrossPromotions = GetCrossPromotions(platform);
      var promos = CrossPromotions.FindAll(p => p.Placement == Placement
        && user.GetResource("PromoClick_" + p.ID).Count < p.ClickLimit
        && (user.GetDate("PromoView_" + p.ID) == null || DateTime.UtcNow - user.GetDate("PromoView_" + p.ID) < TimeSpan.FromMinutes(p.TimeLimit)));

      // Ascending sort, so the smallest Priority value wins. List.Sort is not stable, so among
      // equal priorities the winner does not follow sheet order.
      promos.Sort((a, b) => a.Priority.CompareTo(b.Priority));
      if (promos.Count > 0)
      {
        return promos[0];
      }
      return null;
    }

    /// <summary>
    /// The incremented count is what GetCrossPromotion compares against ClickLimit.
    /// </summary>
    public void RegisterCrossPromoClick(User user, CrossPromotion promo)
    {
      user.GetResource("PromoClick_" + promo.ID).Count++;
    }

    /// <summary>
    /// Only the first view is stored, so the TimeLimit window in GetCrossPromotion counts from that
    /// moment and later views do not extend it.
    /// </summary>
    public void RegisterCrossPromoFirstView(User user, CrossPromotion promo)
    {
      if (user.GetDate("PromoView_" + promo.ID) == null)
      {
        user.SetDate("PromoView_" + promo.ID, DateTime.UtcNow);
      }
    }

    /// <summary>
    /// Fills the Experiments list from the ExperimentSettings sheet. Column 3 is read as a salt
    /// only for rows whose type is exactly "Split"; all other rows get an empty salt.
    /// </summary>
    private void PopulateExperimentOverrides(IExcelDataReader excelReader) 
    {
      Experiments = new List<Experiment>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        string name = excelReader.GetString(0);
        string type = excelReader.GetString(1);
        int value = excelReader.GetInt32(2);
        string salt = "";
        if (type == "Split")
        {
          salt = excelReader.GetString(3);
        }
        Experiments.Add(new Experiment{
          Name = name,
          Type = type,
          Value = value,
          Salt = salt
        });
      }
    }

    /// <summary>
    /// Rows are keyed by the ID in column 0, so a repeated ID keeps the last row's name and count.
    /// </summary>
    private void PopulateGifts(IExcelDataReader excelReader)
    {
      Gifts = new Dictionary<string, Resource>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        string id = excelReader.GetString(0);
        string name = excelReader.GetString(1);
        double count = excelReader.GetDouble(2);

        Gifts[id] = new Resource {
          Name = name,
          Count = count
        };
      }
    }

    /// <summary>
    /// Unknown IDs fall back to the "Default" entry. The dictionary indexer throws
    /// KeyNotFoundException if that entry is missing too. Gifts is only assigned when a Gifts sheet
    /// was read.
    /// </summary>
    public Resource GetGift(string ID)
    {
      if (Gifts.ContainsKey(ID)) {
        return Gifts[ID];
      } else {
        return Gifts["Default"];
      }
    }

    /// <summary>
    /// Appends to the list created in the constructor. Rows with an empty file name are dropped.
    /// </summary>
    private void PopulateHighRollerConfig(IExcelDataReader excelReader)
    {
      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        HighRollerConfig hrConfig = new HighRollerConfig();
        hrConfig.Id = excelReader.GetString(0);
        hrConfig.FileName = excelReader.GetString(1);
        hrConfig.CreditAmount = excelReader.GetInt64(2);
        if (!string.IsNullOrEmpty(hrConfig.FileName)) HighRollerConfigs.Add(hrConfig);
      }
    }

    /// <summary>
    /// Columns 0 to 7 are required. Columns 8 (Lobby) and 9 (StartUnlocked) are read only when the
    /// sheet has them and the cell is not empty; otherwise they keep the defaults 0 and false. Rows
    /// without a name are dropped.
    /// </summary>
    private List<BundleDescription> PopulateBundles(IExcelDataReader excelReader)
    {
      List<BundleDescription> bundles = new List<BundleDescription>();

      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        BundleDescription bundle = new BundleDescription();
        bundle.Name = excelReader.GetString(0);
        bundle.BaseURL = excelReader.GetString(1);
        bundle.FileName = excelReader.GetString(2);
        bundle.Version = excelReader.GetInt32(3);
        bundle.PreloadLevel = excelReader.GetInt32(4);
        bundle.Level = excelReader.GetInt32(5);
        bundle.LoadType = excelReader.GetString(6);
        bundle.Description = excelReader.GetString(7);
        if (excelReader.FieldCount > 8 && !excelReader.IsDBNull(8))
        {
          bundle.Lobby = excelReader.GetInt32(8);
        }
        if (excelReader.FieldCount > 9 && !excelReader.IsDBNull(9))
        {
          bundle.StartUnlocked = excelReader.GetBoolean(9);
        }
        if (!string.IsNullOrEmpty(bundle.Name)) bundles.Add(bundle);
      }

      return bundles;
    }

    /// <summary>
    /// Returns null when no bundle in the chosen variant's list has that name.
    /// </summary>
    public BundleDescription GetBundle(string Name, int variant)
    {
      return GetBundles(variant).Find(b => b.Name == Name);
    }

    /// <summary>
    /// Rows with an index of 0 or less are ignored. Afterwards, duplicates keep the last row for
    /// each index and the result is sorted by index. For example, rows with indices 2, 1, 2 leave
    /// two entries, 1 and then the second 2.
    /// </summary>
    private void PopulateLobbyConfig(IExcelDataReader excelReader)
    {
      //skip first row
      excelReader.Read();
      while(excelReader.Read()) 
      {
        LobbyConfig lobby = new LobbyConfig();
        lobby.Index = excelReader.GetInt32(0);
        lobby.Filename = excelReader.GetString(1);
        lobby.IsRemote = excelReader.GetBoolean(2);
        lobby.ScaleBackground = excelReader.GetBoolean(3);
        lobby.Version = excelReader.GetInt32(4);
        if (lobby.Index > 0) Lobbies.Add(lobby);
      }

      // Remove duplicate lobby definitions
      Lobbies = Lobbies
                  .GroupBy(l => l.Index)
                  .Select(g => g.Last())
                  .OrderBy(l => l.Index)
                  .ToList();
    }

    /// <summary>
    /// Returns null when the lobby list is null or has no lobby with that index.
    /// </summary>
    public LobbyConfig GetLobbyConfig(int lobbyIndex)
    {
      if (Lobbies == null) return null;
      return Lobbies.FirstOrDefault(l => l.Index == lobbyIndex);
    }

    /// <summary>
    /// Variant 0 always uses Bundles. Any other variant uses Bundles2 when that sheet was loaded,
    /// and otherwise falls back to Bundles; for example, variant 3 without a Bundles2 sheet returns
    /// Bundles.
    /// </summary>
    public List<BundleDescription> GetBundles(int variant)
    {
      if (variant == 0 || Bundles2 == null) {
        return Bundles;
      } else {
        return Bundles2;
      }
    }
    
    /// <summary>
    /// Relies on the index sort in PopulateLobbyConfig, so only the lowest-indexed lobby's file
    /// name is checked.
    /// </summary>
    public bool IsFullLobby()
    {
      if (Lobbies == null || Lobbies.Count == 0) return false;
      return Lobbies[0].Filename == "LobbyFull.unity3d";
    } 

    /// <summary>
    /// Reads only the version, scanning the Config sheet from its first row, header included.
    /// Returns column 1 of the first row whose column 0 is "ConfigVersion", or -1 when there is no
    /// Config sheet or no such row.
    /// </summary>
    public static int FindVersionNumber(Stream fileStream)
    {
      // Reading from a binary Excel file ('97-2003 format; *.xls)
      using (IExcelDataReader excelReader = ExcelReaderFactory.CreateBinaryReader(fileStream))
      {
        do
        {
          if (excelReader.Name == "Config") {
            while(excelReader.Read()) 
            {
              if (excelReader.GetString(0) == "ConfigVersion") {
                return excelReader.GetInt32(1);
              }
            }
          }
        } while(excelReader.NextResult());
      }
      return -1;
    }
  }
}
