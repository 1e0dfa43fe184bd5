/*
 * Empty Selectable subclasses, one per tile kind, that add no behaviour of their own.
 */
namespace Playground.Hexagons
{
public class HexArrowsSelectable : HexagonSelectable
{
}

public class HexDetonatorSelectable : HexagonSelectable
{
}

public class HexNormalSelectable : HexagonSelectable
{
}

public class HexagonSelectable : Touches.Selectable
{
}
}
