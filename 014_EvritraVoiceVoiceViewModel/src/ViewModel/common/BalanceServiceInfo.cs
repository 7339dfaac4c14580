/*
 * Data shapes for the account balance JSON, with their display text. BalanceServiceInfo maps one
 * service entry and its list of BalInformation balances. Its AllBalanceValue sums paid and free
 * values over that list, and AllBalanceStr formats the total as hours and minutes, rounding any
 * part minute up. BalInformation maps a single balance, names it by its type and formats its own
 * total, rounding down and showing a less-than-one-minute text for small remainders.
 */
using Evritra.Voice.VoiceViewModel.Common;
using PresenterDisplay = Evritra.Voice.Localization.PresenterDisplay;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public class BalanceServiceInfo
    {
        [JsonProperty(PropertyName = "serviceType")]
        public string ServiceType { get; set; }

        [JsonProperty(PropertyName = "serviceId")]
        public string ServiceID { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        [JsonProperty(PropertyName = "serviceName")]
        public string ServiceName { get; set; }
        [JsonProperty(PropertyName = "note")]
        public string Note { get; set; }
        [JsonProperty(PropertyName = "desc")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "balList")]
        public List<BalInformation> BalInfos { get; set; }

        /// <summary>
        /// These three properties carry no JsonProperty, so they are matched by their own property
        /// names.
        /// </summary>
        public SetMealType CurrentUsingType { get; set; }
        public double RemainderMonthlyTime { get; set; }
        public string Activities { get; set; }
        /// <summary>
        /// Sums BalValue and FreeBalValue over every entry; BalInfos must be non-null, because
        /// foreach over null throws. For example, entries of 100+20 and 30+0 give 150.
        /// </summary>
        public int AllBalanceValue { get { 
                int allbalance = 0;
                foreach (var item in BalInfos)
                {
                    allbalance += item.BalValue;
                    allbalance += item.FreeBalValue;
            }
                return allbalance; }
        }
        private string _allBalanceStr = "--:--:--";
        public string AllBalanceStr
        {
            get
            {
                // Values are treated as seconds, and a remainder rounds up to the next minute. For
                // example, 3725 becomes 3785, giving hh = 1 and mm = 63 - 60 = 3, which reads as
                // one hour and three minutes.
                int time = AllBalanceValue;
                if (AllBalanceValue % 60 > 0)
                {
                    time = time + 60;
                }
                string hour = "";
                string minute = "";
                int hh = time / 60 / 60;
                int mm = (time / 60) - hh * 60;
                // A part is left out when it is zero or below. The minute part starts with a space
                // to separate it from the hour part.
                hour = hh > 0 ? string.Format("{0} "+ Localization.PresenterDisplay.StringResources.HourStr,hh) : "";
                minute = mm > 0 ? string.Format(" {0} " + Localization.PresenterDisplay.StringResources.MinutesStr, mm) : "";

                _allBalanceStr = string.Format("{0} ", hour + minute);
                // Zero or negative totals produce neither part and show as 0 minutes. For example,
                // -30 has a remainder of -30, which is not above zero, so it is not rounded up.
                if (string.IsNullOrEmpty(hour) && string.IsNullOrEmpty(minute))
                {
                    _allBalanceStr = string.Format("0 "+ Localization.PresenterDisplay.StringResources.MinutesStr);
                }
                return _allBalanceStr;
            }
            set
            {
                // Each read rebuilds the text and overwrites this field, so a later read does not
                // return an assigned value.
                _allBalanceStr = value;
            }
        }

    }

    public class BalInformation
    {
        [JsonProperty(PropertyName = "freeBalValue")]
        public int FreeBalValue { get; set; }
        [JsonProperty(PropertyName = "unit")]
        public string Unit { get; set; }
        [JsonProperty(PropertyName = "balValue")]
        public int BalValue { get; set; }
        /// <summary>
        /// 类型:DEVICE_BAL为设备时长, USER_BAL 为账户时长,字段优先级顺序为设备时长大于账户时长
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string BalType { get; set; }
        [JsonProperty(PropertyName = "beginTime")]
        public string BeginTime { get; set; }
        [JsonProperty(PropertyName = "endTime")]
        public string EndTime { get; set; }

        public string BalName { get {
                // The comparisons are ordinal and case-sensitive; any other type, or null, gives
                // an empty name.
                if ("DEVICE_BAL".Equals(BalType))
                {
                    return PresenterDisplay.StringResources.Setting_DeviceTime;
                }
                else if("USER_BAL".Equals(BalType))
                {
                    return PresenterDisplay.StringResources.Setting_AccountTime;
                }
                return "";
            } 
        }

        public bool IsPriority
        {
            get
            {
                // True only for DEVICE_BAL, which the field's note ranks above the account
                // balance.
                return "DEVICE_BAL".Equals(BalType);

            }
        }

        public string AllBalance
        {
            get
            {
                // Unlike AllBalanceStr, this rounds down: 150 gives hh = 0 and mm = 2, shown as 2
                // minutes, and the 30-second remainder is dropped.
                int time = FreeBalValue + BalValue;
                int mod = time % 60;
                string hour = "";
                string minute = "";
                int hh = time / 60 / 60;
                int mm = (time / 60) - hh * 60;
                hour = hh > 0 ? string.Format("{0} "+ PresenterDisplay.StringResources.HourStr,hh) : "";
                minute = mm > 0 ? string.Format("{0} " + PresenterDisplay.StringResources.MinutesStr, mm) : "";

                // The hour and minute parts are joined with no separator, and a space is appended.
                string balanceStr = string.Format("{0} ", hour + minute);
                if (string.IsNullOrEmpty(hour) && string.IsNullOrEmpty(minute))
                {
                    // The remainder matters only when the total is under one minute: 45 gives the
                    // less-than-1-minute text and 0 gives 0 minutes. Negative totals also show 0
                    // minutes, since their remainder is not above zero.
                    if (mod > 0)
                    {
                        balanceStr = string.Format(PresenterDisplay.StringResources.Setting_LessThan + "1" + PresenterDisplay.StringResources.MinutesStr);
                    }
                    else
                    {
                        balanceStr = string.Format("0 " + PresenterDisplay.StringResources.MinutesStr);
                    }
                }
                return balanceStr;
            }
        }
    }
}
