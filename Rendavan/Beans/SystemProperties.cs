/*
 * Carries three strings (operating system, its language and Mtm), each null until set, with no
 * logic beyond get and set.
 */
namespace Rendavan.Beans
{
	public class SystemProperties
    {
        private string os = null;
        private string osLanguage = null;
        private string mtm = null;

        public SystemProperties()
		{
		}

        public string Os
        {
            get { return os; }
            set { os = value; }
        }

        public string OsLanguage
        {
            get { return osLanguage; }
            set { osLanguage = value; }
        }

        public string Mtm
        {
            get { return mtm; }
            set { mtm = value; }
        }
    }
}
