/*
 * Logs the assigned calendar's DateTime to the console each time OnCalendarDateTimeChanged is
 * called, for example from a UI event.
 */
namespace Paroxe.SuperCalendar
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class CalendarEventExample : MonoBehaviour
    {
        [SerializeField]
        private Calendar m_Calendar;

        public void OnCalendarDateTimeChanged()
        {
            Debug.Log(m_Calendar.DateTime);
        }

    }
}
