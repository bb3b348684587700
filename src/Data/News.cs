/*
 * Holds one news record as eight separate values. Each property stores and returns its own private
 * field with no validation or conversion, so any value is accepted unchanged, including null or an
 * empty string.
 */
namespace YAWD.Data
{
    /// <summary>
    /// The class has no access modifier, so it is internal and can only be used from inside its own
    /// assembly.
    /// </summary>
    class News
    {
        /// <summary>
        /// Until a setter runs, the backing fields keep their defaults: 0 for the id and null for
        /// every string. Code that reads a fresh record therefore gets null, not an empty string.
        /// </summary>
        int id;
        string appname;
        string title;
        string body;
        string link;
        string ip;
        string binaryversion;
        string newsurl;

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public string AppName
        {
            get
            {
                return appname;
            }
            set
            {
                appname = value;
            }
        }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }
        public string Body
        {
            get
            {
                return body;
            }
            set
            {
                body = value;
            }
        }
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                link = value;
            }
        }
        public string Ip
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }
        public string BinaryVersion
        {
            get
            {
                return binaryversion;
            }
            set
            {
                binaryversion = value;
            }
        }
        public string NewsUrl
        {
            get
            {
                return newsurl;
            }
            set
            {
                newsurl = value;
            }
        }
    }
}
