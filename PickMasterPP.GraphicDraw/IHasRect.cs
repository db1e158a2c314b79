namespace PickMasterPP.GraphicDraw
{
    /// <summary>
    /// rect형 오브젝트는 이 인터페이스를 구현하며 rect좌표계로 표현됨
    /// </summary>
    public interface IHasRect
    {
        /// <summary>
        /// Position and size of a rect-type shape, read and replaced as a whole Rect value.
        /// </summary>
        Rect CurrentRect { get; set; }
    }
}
