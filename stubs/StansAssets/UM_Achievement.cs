// Stand-in for Ultimate Mobile's UM_Achievement and UltimateMobileSettings (plain re-implementation for the host; not the vendor's code).
using System.Collections.Generic;

// One achievement as set up in the plugin's settings (the editor's data: the host fills these in).
public class UM_Achievement
{
    public string Id { get; set; }
    public bool IsIncremental { get; set; }
    public int Steps { get; set; }
}

public class UltimateMobileSettings
{
    public static UltimateMobileSettings Instance { get; } = new UltimateMobileSettings();

    public List<UM_Achievement> Achievements = new List<UM_Achievement>();

    public UM_Achievement GetAchievementById(string id)
    {
        return Achievements.Find(a => a.Id == id);
    }
}
