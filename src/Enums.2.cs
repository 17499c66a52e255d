namespace JewelKit;

/// <summary>
/// Metals on offer to choose from.
/// </summary>
public enum MaterialType
{
    Silver925,
    Gold9ctYG,
    Gold18ctYG,
    Gold24ctFine,
    Platinum950
}

public enum ProfileType
{
    HalfRound,
    Rectangle,
    KnifeEdge
}

/// <summary>
/// Ring size systems on offer.
/// </summary>
public enum RingSizeSystem
{
    AuUk,
    Us,
    Jp
}

public enum StoneShape
{
    Round,
    Princess,
    Pear,
    Emerald,
    Baguette
}

/// <summary>
/// Bezel is the only setting type here.
/// </summary>
public enum SettingType
{
    Bezel
}

public enum SignetType
{
    Oval,
    Rectangle,
    Crest
}
