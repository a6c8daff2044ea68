/*
 * The two states a ring can be in: opened or closed.
 */
namespace Assets.SKricket
{
   public enum RingState
   {
      Opened,
      Closed,
   }
}
