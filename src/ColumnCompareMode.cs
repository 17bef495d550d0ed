/// <summary>
/// How a grid cell is compared with the chosen value when rows are selected by value.
/// </summary>
internal enum ColumnCompareMode
{
    If_Equal,
    If_Less_Than,
    If_Greater_Than
}
