// Stand-in for the Super Calendar package (namespace Paroxe.SuperCalendar): a date picker whose
// selected date is DateTime (today at first). The user's pick is the host's part: set DateTime or
// call SelectDay; a change raises DateTimeChanged (the scene wires e.g.
// CalendarEventExample.OnCalendarDateTimeChanged to it).
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Paroxe.SuperCalendar
{
    public class Calendar : MonoBehaviour
    {
        DateTime dateTime = System.DateTime.Today;

        public UnityEvent DateTimeChanged = new UnityEvent();

        public DateTime DateTime
        {
            get => dateTime;
            set
            {
                if (dateTime == value) return;
                dateTime = value;
                DateTimeChanged?.Invoke();
            }
        }

        /// <summary>The user clicks a day: the date changes, the time of day stays.</summary>
        public void SelectDay(int year, int month, int day) => DateTime = new DateTime(year, month, day) + dateTime.TimeOfDay;
    }
}
