// Stand-in for NGUI's UIDrawCall: only its Clipping kinds, which panels keep; nothing is drawn.
public class UIDrawCall
{
    public enum Clipping { None, SoftClip }
}
