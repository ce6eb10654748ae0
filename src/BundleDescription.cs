/*
 * Holds one downloadable bundle's row from a Bundles sheet and builds its download URL.
 */
using System;

namespace Engine
{
  public class BundleDescription
  {
    public BundleDescription() {}

    public string Name {get; set;}
    public string BaseURL {get; set;}
    public string FileName {get; set;}
    public int Version {get; set;}
    public int PreloadLevel {get; set;}
    public int Level {get; set;}
    public string LoadType {get; set;}
    public string Description {get; set;}
    public int Lobby {get; set;}
    public bool StartUnlocked {get; set;}

    /// <summary>
    /// Plain concatenation with no separators added, so "base/" + "v2/" + "ios/" + "file" gives
    /// "base/v2/ios/file".
    /// </summary>
    public string GetURL(string platformFolder, string versionFolder) {
      return BaseURL + versionFolder + platformFolder + FileName;
    }
  }
}
