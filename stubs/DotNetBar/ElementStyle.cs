// Stand-in for the DevComponents.DotNetBar UI library: ElementStyle, the style object behind
// LabelX.BackgroundStyle and TextBoxX.Border. Plain Windows Forms draws the controls, so it only keeps the settings.
namespace DevComponents.DotNetBar
{
    public class ElementStyle
    {
        /// <summary>Name of the style class the element takes its look from.</summary>
        public string Class { get; set; } = "";

        public eCornerType CornerType { get; set; } = eCornerType.Square;
    }
}
