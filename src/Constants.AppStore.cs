using UnityEngine;

public static partial class Constants
{
    // App Store
    public const AppStore appStore = AppStore.GooglePlay;     // Manually alter by hand
}

/// <summary>
/// Only one member exists, so appStore can currently only be GooglePlay.
/// </summary>
public enum AppStore
{
    GooglePlay
}
