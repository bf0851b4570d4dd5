/*
 * Value type pairing an x and a y integer.
 */
namespace SudokuModel
{
    struct EntryPoint
    {
        public int x ;
        public int y ;

        public EntryPoint(int x,int y)
        {
            this.x = x ;
            this.y = y ;
        }
    }
}
