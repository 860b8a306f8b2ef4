/*
 * Holds the four edges of a rectangle; the constructor takes a width and height, so (10, 20, 30,
 * 40) gives right 40 and bottom 60.
 */
namespace IxroTor
{
    /// <summary>
    /// Этот класс камуфляж для координат
    /// </summary>
    public struct RECT
    {
        public int left; public int top; public int right; public int bottom;
        public RECT(int left, int top, int width, int height)
        {
            this.left = left; this.top = top; this.right = left + width; this.bottom = top + height;
        }
        public void Clear()
        {
            left = 0; top = 0; right = 0; bottom = 0;
        }
    }
}
