// Stand-in for Unity's UI Toolkit enums (UnityEngine.UIElements) and the UnityEngine text/image enums its styles use.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}

namespace UnityEngine.UIElements
{
    public enum Position { Relative, Absolute }

    public enum DisplayStyle { Flex, None }

    public enum Visibility { Visible, Hidden }

    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }

    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }

    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }

    public enum Wrap { NoWrap, Wrap, WrapReverse }

    public enum Overflow { Visible, Hidden }

    public enum WhiteSpace { Normal, NoWrap, Pre, PreWrap }

    public enum TextOverflow { Clip, Ellipsis }

    public enum PickingMode { Position, Ignore }

    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }

    public enum LengthUnit { Pixel, Percent }

    public enum TrickleDown { NoTrickleDown, TrickleDown }

    /// <summary>
    /// Numbered in order here, so DefaultActionAtTarget, BubbleUp and DefaultAction are 3, 4 and 5;
    /// Unity gives them 5, 3 and 4.
    /// </summary>
    public enum PropagationPhase { None, TrickleDown, AtTarget, DefaultActionAtTarget, BubbleUp, DefaultAction }

    public enum MouseButton { LeftMouse, RightMouse, MiddleMouse }

    public enum SelectionType { None, Single, Multiple }

    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }

    public enum SliderDirection { Horizontal, Vertical }

    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }
}
