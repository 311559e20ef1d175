/*
 * A static one-shot flag: SetError raises it, and CheckForError returns true once, clearing it,
 * until SetError is called again.
 */
namespace Utils
{
    public class DeserialisationErrorHack
    {
        static bool s_ffs = false;

        public static void SetError()
        {
            s_ffs = true;
        }

        public static bool CheckForError()
        {
            if (s_ffs)
            {
                s_ffs = false;

                return true;
            }

            return false;
        }
    }
}
