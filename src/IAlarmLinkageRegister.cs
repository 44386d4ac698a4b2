using System.Data;
using TORTAVIA.NetView.Module;


namespace ServerAlarmLinkageAddin
{
    public interface IAlarmLinkageRegister : IIDName
    {
        /// <summary>
        /// Builds a linkage from a stored row; the row columns are defined by each implementation.
        /// </summary>
        AlarmLinkage CreateAlarmLinkageFromDataRow(DataRow dr);

        AlarmLinkage CreateAlarmLinkage();
    }

}
