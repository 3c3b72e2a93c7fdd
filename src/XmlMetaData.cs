/*
 * Groups three strings, Min, Max and Filter, into one value type with public fields.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    public struct XmlMetaData
    {
        public string Min;
        public string Max;
        public string Filter;
    }
}
