/*
 * Keeps a single game calendar of twelve 28-day months, 336 days a year, with zero-based day,
 * month and year counters. Instance returns an already loaded asset or creates a blank one, and
 * the static accessors read through it. Init sets the counters from a total day count, and AddDay
 * advances them by one. The static Get helpers make the same conversions from any day count
 * without touching the stored state.
 */
using UnityEngine;

public class MoonlighterCalendar : ScriptableObject
{
    static MoonlighterCalendar _instance;

    static string[] _namesPerMonth = {
            "GUI/CALENDAR_JANUARY"
            ,"GUI/CALENDAR_FEBRUARY"
            ,"GUI/CALENDAR_MARCH"
            ,"GUI/CALENDAR_APRIL"
            ,"GUI/CALENDAR_MAY"
            ,"GUI/CALENDAR_JUNE"
            ,"GUI/CALENDAR_JULY"
            ,"GUI/CALENDAR_AUGUST"
            ,"GUI/CALENDAR_SEPTEMBER"
            ,"GUI/CALENDAR_OCTOBER"
            ,"GUI/CALENDAR_NOVEMBER"
            ,"GUI/CALENDAR_DECEMBER"
        };
    static string[] _shortNamesPerMonth = {
            "CALENDAR_JANUARY_SHORT"
            ,"CALENDAR_FEBRUARY_SHORT"
            ,"CALENDAR_MARCH_SHORT"
            ,"CALENDAR_APRIL_SHORT"
            ,"CALENDAR_MAY_SHORT"
            ,"CALENDAR_JUNE_SHORT"
            ,"CALENDAR_JULY_SHORT"
            ,"CALENDAR_AUGUST_SHORT"
            ,"CALENDAR_SEPTEMBER_SHORT"
            ,"CALENDAR_OCTOBER_SHORT"
            ,"CALENDAR_NOVEMBER_SHORT"
            ,"CALENDAR_DECEMBER_SHORT"
        };
    static int[] _daysPerMonth = {28,28,28,28,28,28,28,28,28,28,28,28};
    /// <summary>
    /// Must equal the sum of _daysPerMonth (12 × 28), because Init and the Get helpers subtract it
    /// to strip whole years.
    /// </summary>
    static int _daysPerYear = 336;

    int _day; //Really a "day of the month".
    int _month;
    int _year;

    int _totalDays;

    public static MoonlighterCalendar Instance
    {
        get
        {
            // Unity's overloaded bool test also treats a destroyed instance as missing, so a lost
            // reference is looked up again.
            if(! _instance)
            {
                MoonlighterCalendar[] results = Resources.FindObjectsOfTypeAll<MoonlighterCalendar>();
                if( results != null && results.Length > 0 )
                {
                    _instance = results[0];
                }
            }

            if(!_instance)
            {
                _instance = (MoonlighterCalendar)ScriptableObject.CreateInstance(typeof(MoonlighterCalendar));
            }

            return _instance;
        }
    }

    /// <summary>
    /// Based on the day of the month; since every month has 28 days, each month starts on weekday 0
    /// and Week runs from 0 to 3.
    /// </summary>
    public static int DayOfTheWeek { get { return Instance._day%DaysPerWeek; } }

    public static int Week { get { return Instance._day/DaysPerWeek; } }

    public static int Day { get { return Instance._day; } }
    public static int Month { get { return Instance._month; } }
    public static int Year { get { return Instance._year; } }
    public static int TotalDays {get {return Instance._totalDays; } }

    public static string[] MonthNames { get { return _namesPerMonth; } }
    public static string[] ShortMonthNames { get {return _shortNamesPerMonth; } }

    public static bool IsSunday { get { return DayOfTheWeek == DaysPerWeek-1; } }
    public static int DaysPerWeek { get { return 7; } }

    /// <summary>
    /// month is zero-based from 0 to 11, and any other value falls outside the array and throws.
    /// </summary>
    public static int DaysPerMonth(int month) {return _daysPerMonth[month];}

    public void Init(int daysPassed)
    {
        _day = _month = _year = 0;
        _totalDays = daysPassed;

        // Example: 400 leaves 64 after one year, then 36 and 8 across two months, which gives year
        // 1, month 2, day 8.
        while(daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
            _year++;
        }
        
        int m = 0;
        while(daysPassed >= _daysPerMonth[m])
        {
            daysPassed -= _daysPerMonth[m];
            m++;
        }
        _month = m;
        _day = daysPassed;
    }

    public static void AddDay()
    {
        var c = Instance;
        c._totalDays++;
        c._day++;

        // Rolls day 28 over to day 0 of the next month, and month 12 over to month 0 of the next
        // year.
        if(c._day >= _daysPerMonth[c._month])
        {
            c._day = 0;
            c._month++;
            if(c._month >= _daysPerMonth.Length)
            {
                c._year++;
                c._month = 0;
            }
        }
    }

    public static int GetYear(int daysPassed)
    {
        int output = 0;

        while(daysPassed >= _daysPerYear)
        {
            daysPassed -= _daysPerYear;
            output++;
        }

        return output;
    }

    public static int GetMonth(int daysPassed)
    {
        while(daysPassed >= _daysPerYear) daysPassed -= _daysPerYear;

        int output = 0;
        while(daysPassed >= _daysPerMonth[output])
        {
            daysPassed -= _daysPerMonth[output];
            output++;
        }
        return output;
    }

    public static int GetDay(int daysPassed)
    {
        while(daysPassed >= _daysPerYear) daysPassed -= _daysPerYear;

        int month = 0;
        while(daysPassed >= _daysPerMonth[month])
        {
            daysPassed -= _daysPerMonth[month];
            month++;
        }
        return daysPassed;
    }

    /// <summary>
    /// Counts weeks since day zero, unlike the Week property, which counts within the month.
    /// </summary>
    public static int GetWeek(int daysPassed)
    {
        return daysPassed/DaysPerWeek;
    }

    /// <summary>
    /// Inverse of Init for the start of a month: GetDays(2, 1) = 336 + 28 + 28 = 392.
    /// </summary>
    public static int GetDays(int month, int year)
    {
        int day = 0;
        day += _daysPerYear * year;
        for(int i = 0; i < month; i++)
            day += _daysPerMonth[i];
        return day;
    }

    public static string GetMonthShortName(int month) { return _shortNamesPerMonth[month]; }
}
