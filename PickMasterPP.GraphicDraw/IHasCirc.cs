namespace PickMasterPP.GraphicDraw
{
    /// <summary>
    /// circle형 오브젝트는 이 인터페이스를 구현하며 circ좌표계로 표현 됨
    /// </summary>
    public interface IHasCirc
    {
        /// <summary>
        /// Position and size of a circle-type shape; Circ is not shown, so its fields are not
        /// described here.
        /// </summary>
        Circ CurrentCirc { get; set; }
    }
}
