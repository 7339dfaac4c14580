/*
 * Turns a JSON weather reply into bindable properties for a voice panel. ParseMessage reads the
 * reply text, city, PM2.5, the live observation and a list of forecast days, and builds a
 * WeatherData item for each day. The requested day may arrive as a parsable date or as Chinese
 * words. ProcessDate, ConvertToIntFormat and DigitNum turn such words into the same "MM月dd日  dddd"
 * text used for every forecast day, so a plain string comparison marks the asked-for day.
 * GetPhenomenonImage maps weather wording to themed image URIs, and OnVoicePanelThemeChanged
 * rebuilds them after a theme change. Values a reply leaves out, such as PM2.5 when no air block
 * is sent, keep what an earlier message set.
 */
using Evritra.Voice.Common;
using Evritra.Voice.Localization.PresenterDisplay;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
namespace Evritra.Voice.VoiceViewModel.ViewModel
{
 /// <summary>
 /// One forecast day as shown in the list. Each setter stores the value and raises PropertyChanged
 /// with the property's name, so bound views update item by item.
 /// </summary>
 public class WeatherData:INotifyPropertyChanged
 { 
   #region
    private string _weekDay;
    private string _weather;
    private string _weather_night;
    private int _highTem;
    private int _lowTem;
    private string _wind;
    private string _wind_night;
    private string _wind_direction;
    private string _wind_direction_night;
    private string _phenomenonImageUrl;
    /// <summary>
    /// Set to true only by ParseMessage, on the item whose formatted date equals QueryForDate; it
    /// stays false on the others.
    /// </summary>
    private bool _isTheDayAskedFor;
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
    #region
    private void OnPropertyChanged(string propertyName) {
      if (PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
    #region
    public string WeekDay { get { return _weekDay; } set { _weekDay = value; OnPropertyChanged("WeekDay"); }}
    public string Weather { get { return _weather; } set { _weather = value; OnPropertyChanged("Weather"); } }
    public string Weather_Night { get { return _weather_night; } set { _weather_night = value; OnPropertyChanged("Weather_Night"); } }
    public int HighTem { get { return _highTem; } set { _highTem = value; OnPropertyChanged("HighTem"); } }
    public int LowTem { get { return _lowTem; } set { _lowTem = value; OnPropertyChanged("LowTem"); } }
    public string Wind { get { return _wind; } set { _wind = value; OnPropertyChanged("Wind"); } }
    public string Wind_Night { get { return _wind_night; } set { _wind_night = value; OnPropertyChanged("Wind_Night"); } }
    public string Wind_Direction { get { return _wind_direction; } set { _wind_direction = value; OnPropertyChanged("Wind_Direction"); } }
    public string Wind_Direction_Night { get { return _wind_direction_night; } set { _wind_direction_night = value; OnPropertyChanged("Wind_Direction_Night"); } }
    public string PhenomenonImageUrl { get { return _phenomenonImageUrl; } set { _phenomenonImageUrl = value; OnPropertyChanged("PhenomenonImageUrl"); } }
    /// <summary>
    /// Plain auto-property that raises no change notification. ParseMessage sets it once, before
    /// the item is added to the bound collection, and uses it only to sort the days.
    /// </summary>
    public DateTime Date { get; set; }
    public bool IsTheDayAskedFor { get { return _isTheDayAskedFor; } set { _isTheDayAskedFor = value; OnPropertyChanged("IsTheDayAskedFor"); } }
    #endregion

  }
 public class WeatherViewModel:VoiceViewModelBase
 {
        #region
        /// <summary>
        /// Text returned by the service; it becomes ResponseString only on the "-999" path in
        /// ParseMessage.
        /// </summary>
        private string replyText;
        private bool _showWeatherInfo;
        private bool _showSeperator;
        private string _city;
        /// <summary>
        /// Holds the requested day in the same "MM月dd日  dddd" form that ParseMessage gives every
        /// forecast day, which is what makes the string comparison there work.
        /// </summary>
        private string _queryForDate;
        private string _pm25;
        private string _currentTem;
        private string _currentWeatherImage;
        private int _humidity;
        private string _currentWeather;
        private ObservableCollection<WeatherData> _weatherForecast;
        #endregion

        #region
        public WeatherViewModel()
        {
          // Every string starts empty rather than null, so bindings and later Equals calls on
          // these values have a value to work with.
          replyText = "";
      _showWeatherInfo = true;
      _showSeperator = true;
      _city = "";
      _queryForDate = DateTime.Now.Date.ToString("MM月dd日  dddd",CultureInfoManager.CurrentUICulture);
      _pm25 = "";
      _currentTem = "";
      _currentWeatherImage = "";
      _currentWeather = "";
      // Seven empty placeholder days, so TempRange can read item 0 before the first message has
      // been parsed.
      _weatherForecast = new ObservableCollection<WeatherData>(new WeatherData[] {new WeatherData(), new WeatherData(), new WeatherData(), new WeatherData(), new WeatherData(), new WeatherData(), new WeatherData() });
      // Tells the base class which service this view model serves.
      ModelServiceType = ServiceType.TP_WEATHER;
    }

    public bool ShowWeatherInfo
    {
      get { return this._showWeatherInfo; }
      set
      {
        _showWeatherInfo = value;
        this.OnPropertyChanged("ShowWeatherInfo");
      }
    }

    public bool ShowSeperator
    {
      get { return this._showSeperator; }
      set
      {
        _showSeperator = value;
        this.OnPropertyChanged("ShowSeperator");
      }
    }

    /// <summary>
        /// 当日日期数据
        /// </summary>
        public string NowDate
        {
            get {
                // Worked out on every read from the current clock and UI culture; no change
                // notification is ever raised for it.
                return DateTime.Now.Date.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            }
        }
        /// <summary>
        /// 当日温度范围
        /// </summary>
        public string TempRange
        {
            get
            {
                // Puts the high value first, so high 20 and low 10 give "20℃ ~ 10℃". It reads item
                // 0, so the collection needs at least one entry when this is read.
                return string.Format("{0}℃ ~ {1}℃", WeatherForecast[0].HighTem, WeatherForecast[0].LowTem);
            }
        }
        /// <summary>
        /// 城市名称
        /// </summary>
        public string City
        {
            get { return _city; }
            set { _city = value; OnPropertyChanged("City"); }
        }
        /// <summary>
        /// 天气查询的对应时间
        /// </summary>
        public string QueryForDate
        {
      get { return _queryForDate; }
      set
      {
        _queryForDate = value;
        this.OnPropertyChanged("QueryForDate");
      }
    }
        /// <summary>
        /// PM2.5
        /// </summary>
        public string PM25
        {
            get { return _pm25; }
            set { _pm25 = value; OnPropertyChanged("PM25"); }
        }
        public string CurrentTem
        {
            get { return _currentTem; }
            set { _currentTem = value; OnPropertyChanged("CurrentTem"); }
        }
        public string CurrentWeatherImage
        {
            get { return _currentWeatherImage; }
            set { _currentWeatherImage = value; OnPropertyChanged("CurrentWeatherImage"); }
        }
        public int Humidity
        {
            get { return _humidity; }
            set { _humidity = value; OnPropertyChanged("Humidity"); }
        }
        public string CurrentWeather
        {
            get { return _currentWeather; }
            set { _currentWeather = value; OnPropertyChanged("CurrentWeather"); }
        }
        /// <summary>
        /// 天气预报数据
        /// </summary>
        public ObservableCollection<WeatherData> WeatherForecast
        {
            get
            {
                return _weatherForecast;
            }
            set
            {
                _weatherForecast = value;
                OnPropertyChanged("WeatherForecast");
                // TempRange is derived from item 0 of the collection, so it has to be re-announced
                // whenever the collection is swapped.
                OnPropertyChanged("TempRange");
            }

        }
        #endregion

      /// <summary>
      /// Fills every display property from one JSON reply. It returns false when the forecast list
      /// is missing or any step throws, and true otherwise.
      /// </summary>
      public override bool ParseMessage(string content)
    {
      Logger.Instance.Info("WeatherViewModel", "ParseMessage", "Begin");
      try
      {
        // Malformed JSON makes JObject.Parse throw, and the catch below turns that into a false
        // result.
        JObject root = JObject.Parse(content);
        if (root == null)
        {
          Logger.Instance.Error("WeatherViewModel", "ParseMessage", "Parse Failed!");
          return false;
        }
        replyText = root["reply"] == null ? "" : root["reply"].ToString();  //从话痨获取的返回
        // With no "date" key, the current time's text stands in, so the general parse below
        // resolves the request to today.
        string dateStr = root["date"] == null ? DateTime.Now.ToString() : root["date"].ToString();//获取天气查询对应的日期

        /*处理日期格式：①20180306，②今天|明天|后天|本周三/周三，③周三；*/
        DateTime NormalDate = DateTime.Now;
        // Tries three things in order: an exact yyyyMMdd value, then any date the UI culture can
        // parse, then the Chinese day words handled by ProcessDate.
        if (DateTime.TryParseExact(dateStr, "yyyyMMdd", CultureInfoManager.CurrentUICulture, System.Globalization.DateTimeStyles.None, out NormalDate))
        {
          QueryForDate = NormalDate.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
        }
        else if (DateTime.TryParse(dateStr, out NormalDate))
        {
          QueryForDate = NormalDate.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
        }
        else
          QueryForDate = ProcessDate(dateStr);

        // City, PM2.5 and the observation are assigned before the forecast check, so a reply
        // without "forecast7d" still changes them even though the method returns false.
        City = root["city"] == null ? "" : root["city"].ToString();
        JToken AirObject = root["air"];
        if (AirObject != null)
        {
          // Only touched when an "air" block exists; otherwise the previous PM2.5 text stays.
          PM25 = AirObject["pm25"] == null ? "" : AirObject["pm25"].ToString();
        }
        JToken ObserveObject = root["observe"];//获取天气接口返回的实况内容
        if (ObserveObject != null)
        {
          // The observed temperature is only a fallback: if a forecast day matches QueryForDate
          // below, CurrentTem is overwritten with that day's "low / high" text.
          CurrentTem = ObserveObject["temperature"] == null ? "" : string.Format("{0}", ObserveObject["temperature"].ToString());
          // A humidity value that is not an integer makes int.Parse throw, so the whole message is
          // rejected through the catch.
          Humidity = ObserveObject["humidity"] == null ? 0 : int.Parse(ObserveObject["humidity"].ToString());
        }
        #region 解析七天天气信息
        JToken Forecast7D = root["forecast7d"];
        // A missing forecast list is the only key whose absence fails the message on purpose.
        if (Forecast7D == null)
        {
          Logger.Instance.Error("WeatherViewModel", "ParseMessage", "Get forecast data failed!");
          return false;
        }
        List<JToken> dateForecasts = new List<JToken>();
        /*处理天气接口返回的数据（一周七天数据）*/
        foreach (var child in Forecast7D.Children())
        {
          dateForecasts.Add(child);
        }
        List<WeatherData> weatherForecasts = new List<WeatherData>();
        DateTime outParsedValue = DateTime.Now;
        DateTime.TryParse(QueryForDate,out outParsedValue);
        foreach (var dateForecast in dateForecasts)
        {
            // A day without "date" is treated as now. A text TryParse cannot read leaves dt at
            // DateTime.MinValue, which sorts that day first.
            string dtStr = dateForecast["date"] == null ? DateTime.Now.ToString() : dateForecast["date"].ToString();
            DateTime dt = DateTime.Now;
            DateTime.TryParse(dtStr, out dt);
            // Formats the day exactly as QueryForDate is formatted, so the comparison below can
            // match.
            dtStr = dt.ToString("MM月dd日  dddd",CultureInfoManager.CurrentUICulture);
            WeatherData weatherForecast = new WeatherData();
            // Absent temperatures become 0, but a non-integer value throws and fails the whole
            // message.
            weatherForecast.HighTem = dateForecast["highTem"]==null?0:int.Parse(dateForecast["highTem"].ToString());
            weatherForecast.LowTem = dateForecast["lowTem"] == null ? 0 : int.Parse(dateForecast["lowTem"].ToString());
            weatherForecast.Weather = dateForecast["weather"] == null ? "" : dateForecast["weather"].ToString();
            weatherForecast.Wind = dateForecast["wind"] == null ? "" : dateForecast["wind"].ToString();
            weatherForecast.Wind_Direction = dateForecast["wind_direction"] == null ? "" : dateForecast["wind_direction"].ToString();
            weatherForecast.Wind_Direction_Night = dateForecast["wind_direction_night"] == null ? "" : dateForecast["wind_direction_night"].ToString();
            weatherForecast.Wind_Night = dateForecast["wind_night"] == null ? "" : dateForecast["wind_night"].ToString();
            weatherForecast.Weather_Night = dateForecast["weather_night"] == null ? "" : dateForecast["weather_night"].ToString();
            weatherForecast.WeekDay = dt.ToString("dddd", CultureInfoManager.CurrentUICulture);
            // The image is worked out from the daytime weather text only.
            weatherForecast.PhenomenonImageUrl = GetPhenomenonImage(weatherForecast.Weather);
            weatherForecast.Date = dt;
            weatherForecasts.Add(weatherForecast);
            // If several entries format to the same day, each of them is flagged and the last one
            // decides the Current* values.
            if (QueryForDate.Equals(dtStr))
            {
                weatherForecast.IsTheDayAskedFor = true;
                CurrentWeatherImage = GetPhenomenonImage(dateForecast["weather"] == null ? "" : dateForecast["weather"].ToString());
                CurrentWeather = dateForecast["weather"] == null ? "" : dateForecast["weather"].ToString();
                // Gives the low value first, so low 10 and high 20 show as "10 / 20".
                CurrentTem = string.Format("{0} / {1}", dateForecast["lowTem"] == null ? 0 : int.Parse(dateForecast["lowTem"].ToString()), dateForecast["highTem"] == null ? 0 : int.Parse(dateForecast["highTem"].ToString()));
            }
        }
        // Puts the days in ascending date order so that the trim below keeps the earliest ones.
        if (weatherForecasts.Count > 1)
                weatherForecasts.Sort((x, y) => { return x.Date.CompareTo(y.Date); });
        // Keeps only the first four days after sorting. Seven entries lose items 4 to 6. A matched
        // day beyond the fourth disappears from the list, but the Current* values it set remain.
        if (weatherForecasts.Count > 4)
          weatherForecasts.RemoveRange(4,weatherForecasts.Count - 4);
        // Assigning a new collection raises WeatherForecast and TempRange through the setter, and
        // replaces the seven placeholders.
        WeatherForecast = new ObservableCollection<WeatherData>(weatherForecasts);
        if (WeatherForecast.Count <= 0)
          ShowSeperator = false;
        else
          ShowSeperator = true;
        // A matched day has already replaced CurrentTem with "low / high" text. So this branch is
        // reached only when no day matched and the observed temperature came back as "-999". The
        // panel then shows the service's own reply instead of the weather block.
        if (CurrentTem.Equals("-999"))
        {
          ResponseString = replyText;
          ShowWeatherInfo = false;
        }
        else
        {
          ShowWeatherInfo = true;
          // The localized template gets the city name as its only argument.
          ResponseString = string.Format(StringResources.VoicePanel_WeatherReplay, City);
        }
        #endregion
      }
      catch (Exception ex)
      {
        // Any exception raised above, including number parsing, ends up here. Properties set
        // before the failure keep their new values.
        Logger.Instance.Error("WeatherViewModel", "ParseMessage", "Failed for {0}", ex.Message);
        return false;
      }
      Logger.Instance.Info("WeatherViewModel", "ParseMessage", "End");
      return true;

    }
   /// <summary>
   /// Turns spoken day words into "MM月dd日  dddd" text. Weekday words work out an offset addDay, and
   /// the date is now minus addDay, so negative values point forward. Relative words such as 明天
   /// return at once. Anything else goes through ConvertToIntFormat and a zh-CN parse.
   /// </summary>
   private string ProcessDate(string DateStr)
    {
        string outputStr = DateTime.Now.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
        DateTime now = DateTime.Now;
        DateTime dtstr = DateTime.Now;
        int? addDay = null;
        switch (DateStr)
        {
            case "周一":
            case "本周一":
            case "星期一":
                // Apart from Sunday, this week runs Monday to Sunday, so a positive offset points
                // back. On Sunday, addDay becomes -1 and now − (−1 day) resolves to tomorrow.
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Monday;
                break;
            case "周二":
            case "本周二":
            case "星期二":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 2;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Tuesday;
                break;
            case "周三":
            case "本周三":
            case "星期三":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 3;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Wednesday;
                break;
            case "周四":
            case "本周四":
            case "星期四":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 4;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Thursday;
                break;
            case "周五":
            case "本周五":
            case "星期五":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 5;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Friday;
                break;
            case "周六":
            case "本周六":
            case "星期六":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -6;
                else
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Saturday;
                break;
            case "周日":
            case "本周日":
            case "星期日":
                // Sunday counts as the last day of the week: on a Thursday, 4 − 0 − 7 = −3 gives
                // three days ahead. On a Sunday the −7 is reset to 0, meaning today.
                addDay = (int)now.DayOfWeek - (int)DayOfWeek.Sunday - 7;
                if (addDay == -7)
                    addDay = 0;
                break;
            case "下周一":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Monday - 7;
                break;
            case "下周二":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 2;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Tuesday - 7;
                break;
            case "下周三":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 3;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Wednesday - 7;
                break;
            case "下周四":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 4;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Thursday - 7;
                break;
            case "下周五":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -1 * 5;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Friday - 7;
                break;
            case "下周六":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -6;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Saturday - 7;
                break;
            case "下周日":
                if (now.DayOfWeek == DayOfWeek.Sunday)
                    addDay = -7;
                else
                    addDay = (int)now.DayOfWeek - (int)DayOfWeek.Sunday - 7 - 7;
                break;
            case "明天":
                // These relative words skip the offset step and count from the current time
                // directly.
                return DateTime.Now.AddDays(1).ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            case "后天":
                return DateTime.Now.AddDays(2).ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            case "昨天":
                return DateTime.Now.AddDays(-1).ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            case "前天":
                return DateTime.Now.AddDays(-2).ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            case "大前天":
                return DateTime.Now.AddDays(-3).ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
            default:
                // 号 is a common spoken alternative to 日 for the day of the month;
                // ConvertToIntFormat only splits on 日.
                if (DateStr.Contains("号"))
                    DateStr = DateStr.Replace("号", "日");
                DateStr = ConvertToIntFormat(DateStr);
                // If the rebuilt text still cannot be parsed, it is returned as is. It then cannot
                // equal any formatted forecast day, so no day gets flagged as asked for.
                if (DateTime.TryParse(DateStr, new CultureInfo("zh-CN", true), DateTimeStyles.AdjustToUniversal, out dtstr))
                    return dtstr.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
                return DateStr;
        }
        if (addDay != null)
        {
            // Only whole days are subtracted, so the time of day stays that of now.
            var days = new TimeSpan(addDay.Value, 0, 0, 0);
            dtstr = now.Subtract(days);
            outputStr = dtstr.ToString("MM月dd日  dddd", CultureInfoManager.CurrentUICulture);
        }
        return outputStr;
    }
    /// <summary>
    /// Rewrites Chinese numerals in a "年/月/日" date into Arabic digits and fills in the current
    /// year, month or day for any part that is missing. "十二月二十五日" becomes the current year followed
    /// by "年12月25日". Any exception returns the input unchanged.
    /// </summary>
    private string ConvertToIntFormat(string dateStr)
    {
      string DateTimeStr = dateStr;
      Logger.Instance.Info("WeatherViewModel", "ConvertToIntFormat", "Begin and dateStr is {0}", dateStr);
      string year_int;
      string month_int;
      string date_int;
      try
      {
        // The defaults come from today, so "十五日" alone stays in the current year and month.
        year_int = DateTime.Now.Year.ToString();
        month_int = DateTime.Now.Month.ToString();
        date_int = DateTime.Now.Day.ToString();
        if (dateStr.Contains("年"))
        {
          // The year is converted one character at a time, since spoken years name each digit
          // separately.
          year_int = dateStr.Substring(0, dateStr.IndexOf("年"));
          StringBuilder sbstr = new StringBuilder();
          foreach (var chr in year_int)
          {
            sbstr.Append(DigitNum(chr));
          }
          year_int = sbstr.ToString();
          dateStr = dateStr.Substring(dateStr.IndexOf("年") + 1);
        }
        if (dateStr.Contains("月"))
        {
          month_int = dateStr.Substring(0, dateStr.IndexOf("月"));
          // A lone 十 would otherwise map to "0" through DigitNum.
          if (month_int.Equals("十"))
            month_int = "10";
          else
          {
            // A leading 十 stands for a tens digit of 1, so "十一" becomes "1一" and then "11".
            if (month_int.StartsWith("十"))
              month_int = month_int.Replace("十", "1");
            StringBuilder sbstr = new StringBuilder();
            foreach (var chr in month_int)
            {
              sbstr.Append(DigitNum(chr));
            }
            month_int = sbstr.ToString();
          }
          dateStr = dateStr.Substring(dateStr.IndexOf("月") + 1);
        }
        if (dateStr.Contains("日"))
        {
          date_int = dateStr.Substring(0, dateStr.IndexOf("日"));
          // Three-character days such as "二十五" drop the middle 十, giving "二五" and then "25". "二十"
          // keeps two characters, and DigitNum maps its 十 to "0", giving "20".
          if (date_int.Length > 2)
            date_int = string.Format("{0}{1}", date_int[0], date_int[2]);
          if (date_int.Equals("十"))
            date_int = "10";
          else
          {
            if (date_int.StartsWith("十"))
              date_int = date_int.Replace("十", "1");
            StringBuilder sbstr = new StringBuilder();
            foreach (var chr in date_int)
            {
              sbstr.Append(DigitNum(chr));
            }
            date_int = sbstr.ToString();
          }
          dateStr = dateStr.Substring(dateStr.IndexOf("月") + 1);
        }
        // Arabic digits pass through DigitNum unchanged, so mixed input like "3月十五日" also comes
        // out as plain digits.
        return string.Format("{0}年{1}月{2}日", year_int, month_int, date_int);
      }
      catch (Exception ex)
      {
        Logger.Instance.Error("WeatherViewModel", "ConvertToIntFormat", "Failed for {0}", ex.Message);
      }
      Logger.Instance.Info("WeatherViewModel", "ConvertToIntFormat", "End");
      return DateTimeStr;
    }
    /// <summary>
    /// Maps one Chinese numeral to a digit string; any other character is returned as is.
    /// </summary>
    private string DigitNum(char c)
    {
      switch (c)
      {
        case '零':
          return "0";
        case '一':
          return "1";
        case '二':
          return "2";
        case '三':
          return "3";
        case '四':
          return "4";
        case '五':
          return "5";
        case '六':
          return "6";
        case '七':
          return "7";
        case '八':
          return "8";
        case '九':
          return "9";
        // Mapped to "0" so that a trailing 十, as in "二十", reads as a zero units digit; callers
        // handle a leading 十 themselves.
        case '十':
          return "0";
        default:
          return c.ToString();
      }
    }
        /// <summary>
        /// 不同天气状况有对应图片
        /// </summary>
        private string GetPhenomenonImage(string phenomenon)
        {
            // Weather wording with no matching case gets an empty string, so no image is shown.
            string result = "";
            switch (phenomenon)
            {
                case "晴":
                    // The current theme name is part of every URI, so a URI goes stale when the
                    // theme changes; OnVoicePanelThemeChanged recomputes them. Several wordings
                    // share one image file, as the grouped cases below show.
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/00晴.png";
                    break;
                case "多云":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/01多云.png";
                    break;
                case "阴":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/02阴.png";
                    break;
                case "阵雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/03阵雨.png";
                    break;
                case "雷阵雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/04雷阵雨.png";
                    break;
                case "雷阵雨伴有冰雹":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/05雷阵雨伴有冰雹.png";
                    break;
                case "雨夹雪":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/06雨夹雪.png";
                    break;
                case "大雨":
                case "大到暴雨":
                case "暴雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/092310.png";
                    break;
                case "大暴雨":
                case "特大暴雨":
                case "暴雨到大暴雨":
                case "大暴雨到特大暴雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/11122425.png";
                    break;
                case "阵雪":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/13阵雪.png";
                    break;
                case "大雪":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/16大雪.png";
                    break;
                case "暴雪":
                case "大到暴雪":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/1728.png";
                    break;
                case "雾":
                case "浓雾":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/1832.png";
                    break;
                case "冻雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/19冻雨.png";
                    break;
                case "沙尘暴":
                case "强沙尘暴":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/2031.png";
                    break;
                case "浮沉":
                case "扬沙":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/2930.png";
                    break;
                case "雨":
                case "小雨":
                case "小到中雨":
                case "中雨":
                case "中到大雨":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/30107210822.png";
                    break;
                case "雪":
                case "小雪":
                case "小到中雪":
                case "中雪":
                case "中到大雪":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/30214261527.png";
                    break;
                case "霾":
                case "轻度霾":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/5354.png";
                    break;
                case "重度霾":
                case "严重霾":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/5556.png";
                    break;
                case "大雾":
                case "强浓雾":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/5749.png";
                    break;
                case "特强浓雾":
                    result = @"pack://application:,,,/GlobalPresenter;component/Themes/" + ThemeManager.VoicePanelTheme.ToString() + @"/Images/weather/58.png";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Recomputes the themed image URIs from the stored weather texts, both for every item in
        /// the forecast list and for the current-day image.
        /// </summary>
        public void OnVoicePanelThemeChanged()
        {
            for (int i = 0; i < WeatherForecast.Count; i++)
            {
                WeatherForecast[i].PhenomenonImageUrl=GetPhenomenonImage(WeatherForecast[i].Weather);
            }
            CurrentWeatherImage = GetPhenomenonImage(CurrentWeather);
        }
    }
}
