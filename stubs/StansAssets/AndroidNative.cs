// Stand-in for Stan's Assets Android Native types GooglePlusAPI, AndroidAppInfoLoader, PackageAppInfo (plain re-implementation for the host; not the vendor's code).
using System;
using SA.Common.Pattern;
using UnityEngine;

public class GooglePlusAPI : Singleton<GooglePlusAPI>
{
    // Forgetting the default account signs the stand-in player out.
    public void ClearDefaultAccount()
    {
        Debug.Log("GameServices: clear default Google account");
        Singleton<UM_GameServiceManager>.Instance.Disconnect();
    }
}

public class PackageAppInfo
{
    public string packageName;
}

public class AndroidAppInfoLoader : Singleton<AndroidAppInfoLoader>
{
    public static event Action<PackageAppInfo> ActionPacakgeInfoLoaded;

    bool loading;

    public void LoadPackageInfo()
    {
        Debug.Log("GameServices: load package info");
        loading = true;
    }

    void Update()
    {
        if (!loading) return;
        loading = false;
        ActionPacakgeInfoLoaded?.Invoke(new PackageAppInfo { packageName = StandIn.GameServices.PackageName });
    }
}
