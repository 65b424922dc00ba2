// Anti-aliasing of a post effect's render texture: the number of samples taken for each pixel.
public enum RTAA_METHOD
{
    NONE = 1,
    X2 = 2,
    X4 = 4,
}
