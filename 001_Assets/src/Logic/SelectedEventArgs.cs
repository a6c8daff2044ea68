/*
 * Event data that carries one integer index, fixed once at construction.
 */
namespace Logic
{
    public class SelectedEventArgs : System.EventArgs
    {
        public readonly int Index;

        public SelectedEventArgs(int index)
        {
            Index = index;
        }
    }
}
