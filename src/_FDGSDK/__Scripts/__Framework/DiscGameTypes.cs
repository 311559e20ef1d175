/// <summary>
/// Disc flight curve choices, from straight to standard curve, Default first.
/// </summary>
public enum DiscFlightCurve
{
    Default,
    Straight,
    SlightCurve,
    StandardCurve
};
