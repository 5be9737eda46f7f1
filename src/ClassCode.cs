/*
 * Enumerates four alarm device categories (medical, fire, panic and burglar) as fixed integer
 * codes 0 through 3.
 */
using RalteTec.Models;

namespace RalteTec
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum ClassCode
    {
        #region 报警设备-医疗
        Medical = 0,
        #endregion
        #region 报警设备-消防
        FIRE_ALARMS = 1,
        #endregion
        #region 报警设备-求助
        PANIC_ALARMS = 2,
        #endregion
        #region 报警设备-入侵
        BURGLAR_ALARMS = 3,
        #endregion
    }


}
