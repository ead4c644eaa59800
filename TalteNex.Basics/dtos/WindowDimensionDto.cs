/*
 * Typed form of a SetWindowDimensions payload; each value is copied onto the matching window
 * property.
 */
namespace TalteNex.Basics.dtos;

public class WindowDimensionDto
{
    public int Width { get; set; }
    public int Height { get; set; }
    public int MinWidth { get; set; }
    public int MaxWidth { get; set; }
    public int MinHeight { get; set; }
    public int MaxHeight { get; set; }
}
