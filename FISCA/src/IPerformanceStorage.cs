using System.Xml.Linq;

namespace FISCA
{
    /// <summary>
    /// Stores the performance records that PerformanceService collects.
    /// </summary>
    public interface IPerformanceStorage
    {
        void Save(XElement data);
    }
}
