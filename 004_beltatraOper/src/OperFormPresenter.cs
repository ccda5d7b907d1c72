/*
 * Keeps the processing date shown on the operator form in step with the configuration and, in
 * timer mode, moves it forward automatically. SetForm must run first: it stores the form and hooks
 * both the form's load event and the day-opening event from OpenDayUtils. On load, the form shows
 * the configured date. In timer mode, a Windows Forms timer is then set for the next midnight of
 * the configured time zone. Every path, whether a timer tick, the external event or a date string,
 * ends in ChangeDay(DateTime), which alone writes the new date, saves the configuration and
 * refreshes the form.
 */
using obveza.Logs;
using obveza.Tools;
using beltatra.Cfg;
using System;
using System.Windows.Forms;
using beltatra.Cfg.ConfigMappers;
using EnumTypes = beltatra.Cfg.EnumTypes;
using Timer = System.Windows.Forms.Timer;

namespace beltatra.Oper
{
    public class OperFormPresenter
    {
        private IOperForm _operForm;

        /// <summary>
        /// One timer is reused for every rollover. SetTimer stops it, sets its interval to the time
        /// left until the next target and starts it again.
        /// </summary>
        private readonly Timer _timerodchange = new Timer();


        public void SetForm(IOperForm operForm)
        {
            _operForm = operForm;
            _operForm.OperFormLoad += _operForm_OperFormLoad;
            beltatra.Common.Tools.OpenDayUtils.ReceiveEd574ModeByReglament += ChangeDay;
        }

        private void _operForm_OperFormLoad(object sender, EventArgs e)
        {
            _operForm.SetOperationalDay(beltatraCfg.Processing.ProcessingDateAsString);
            if (beltatraCfg.Processing.DayOpeningMode == EnumTypes.DayOpeningMode.По_таймеру)
            {
                StartDayChangeTimer();
            }
        }

        private void StartDayChangeTimer()
        {
            SetTimer();
            // The Tick handler is attached only after the first arming, and once for each call to
            // this method.
            _timerodchange.Tick += _timerodchange_Tick;
        }

        private void _timerodchange_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from firing again while the day is being changed.
            // SetTimer then computes a fresh interval, because the time to the next target differs
            // from the last one.
            _timerodchange.Stop();
            ChangeDay(beltatraCfg.Processing.DaysShifting);
            SetTimer();
            _timerodchange.Enabled = true;
        }

        private void SetTimer()
        {
            SetTimer(beltatraCfg.Processing.AutoDayOpeningTimeZone);
        }

        #region инициализация таймера смены БД по времени

        /// <summary>
        /// Finds the local clock time of midnight in the given zone. For example, with local time
        /// at UTC+3 and the zone set to UTC, local midnight converts to 21:00 of the previous day,
        /// so the difference is +3 h and the target is 03:00 today, or 03:00 tomorrow if that time
        /// has passed. The interval therefore stays under one day.
        /// </summary>
        private void SetTimer(string timeZoneInfo)
        {
            _timerodchange.Stop();
            TimeZoneInfo tzInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneInfo);            
            DateTime localTime = TimeZoneInfo.ConvertTime(DateTime.Now.Date, tzInfo);
            
            TimeSpan timeDifference = DateTime.Now.Date - localTime;
            DateTime newTz = DateTime.Now.Date.Add(timeDifference);
            DateTime now = DateTime.Now;
            newTz = new DateTime(now.Year, now.Month, now.Day, newTz.Hour, newTz.Minute, newTz.Second);
            if (newTz < now) { newTz = newTz.AddDays(1); }
            _timerodchange.Interval = (int)(newTz - now).TotalMilliseconds;            
            _timerodchange.Start();
            ObvezaLog.Print(LogMsgTypes.Info, Properties.Resources.setBDChangeTimer, 
                string.Format(Properties.Resources.selectedTimezone, tzInfo, TimeZoneInfo.ConvertTime(newTz, tzInfo)));
            ObvezaLog.Print(LogMsgTypes.Info, Properties.Resources.setBDChangeTimer, 
                string.Format(Properties.Resources.timerSetInterval, _timerodchange.Interval, newTz.ToUniversalTime(), newTz));
        }

        private void ChangeDay(int addDay)
        {
            // The new date is today's UTC date plus the shift, not today's local date.
            DateTime newDay = DateTime.UtcNow.Date;
            ChangeDay(newDay.AddDays(addDay));
        }

        public void ChangeDay(string newDay)
        {
            ChangeDay(Input.StrToDate(newDay));
        }

        #endregion

        /// <summary>
        /// When the dates are equal, the method only logs. Any exception is logged as a warning and
        /// not rethrown, so the caller and the timer keep running.
        /// </summary>
        private void ChangeDay(DateTime newDay)
        {
            try
            {
                DateTime oldDay = beltatraCfg.Processing.ProcessingDate;
                //Смена БД осуществляется только при условии, что новая рабочая дата не совпадает с текущей
                if (oldDay != newDay)
                {
                    beltatraCfg.Processing.ProcessingDate = newDay;
                    beltatraCfg.Save();
                    _operForm.SetOperationalDay(newDay.ToString("dd.MM.yyyy"));
                    //настраиваем генератор последовательностей
                    BeltatraSeq.Init(beltatraCfg.ClientInfo.Uic);
                    ObvezaLog.Print(LogMsgTypes.Info, nameof(ChangeDay),
                                 string.Format(Oper.Properties.Resources.changeBDDate, 
                                     oldDay, newDay));
                    // The rejected-items check looks at the day being closed, not the new one.
                    if (beltatra.Common.Tools.OpenDayUtils.CheckErrorsInDay(oldDay))
                    {
                        ObvezaLog.Print(LogMsgTypes.Error, "ChangeDay.checkErrorsInDay", 
                            Oper.Properties.Resources.procDateThereAreRejected);
                    }
                    //сравнить все каталоги выходящих и удалить мусор из них
                    beltatra.Common.Tools.OpenDayUtils.CheckOutputFolders();
                }
                else
                {
                    ObvezaLog.Print(LogMsgTypes.Info, nameof(ChangeDay),
                        string.Format(Oper.Properties.Resources.bdAlreadyOpened, newDay));
                }
            }
            catch (Exception e)
            {
                ObvezaLog.Print(LogMsgTypes.Warning, nameof(ChangeDay), e.Message);
            }
        }
    }
}
