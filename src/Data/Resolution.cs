/*
 * Holds a named entry with a string id and an on/off flag. Each property passes straight through
 * to its field, so Id and Name stay null and Enabled stays false until they are set.
 */
namespace YAWD.Data
{
    public class Resolution
    {
        string id;
        string name;
        bool enabled;


        public string Id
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

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
    }
}
