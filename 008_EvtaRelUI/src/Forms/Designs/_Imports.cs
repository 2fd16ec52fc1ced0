/*
 * Declares an empty _Imports class whose Execute method does nothing.
 */
namespace EvtaRel.UI.Forms.Designs
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
