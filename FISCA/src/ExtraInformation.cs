/*
 * Pairs a name with a string of data, both fixed by the constructor.
 */
namespace FISCA
{
    internal class ExtraInformation
    {
        public ExtraInformation(string name, string data)
        {
            this.Name = name;
            this.Data = data;
        }

        public string Name { get; private set; }

        public string Data { get; private set; }
    }
}
