// Stand-in for the DevComponents.DotNetBar UI library: the style enums its callers set.
namespace DevComponents.DotNetBar
{
    /// <summary>Colour scheme of a ButtonX.</summary>
    public enum eButtonColor
    {
        BlueWithBackground,
        OrangeWithBackground
    }

    /// <summary>Visual style of a DotNetBar control.</summary>
    public enum eDotNetBarStyle
    {
        Office2007,
        Office2010
    }

    /// <summary>Corner shape of an element's border.</summary>
    public enum eCornerType
    {
        Square
    }
}
