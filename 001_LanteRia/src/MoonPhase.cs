/*
 * Picks a moon sprite from today's date: the date becomes a Julian day number, that becomes a day
 * of the lunar cycle from 1 to 30, and Start maps pairs of days onto sprites 01 to 14, with days
 * 14 to 16 or jSpawnMangager.moonSecretAccess choosing sprite 08. Start fetches the tk2dSprite
 * itself, replacing any assigned moonSprite.
 */
using UnityEngine;
using System;

public class MoonPhase : MonoBehaviour
{
    public float Phase;
    public tk2dSprite moonSprite;


    // Use this for initialization
    void Start()
    {
        moonSprite = GetComponent<tk2dSprite>();

        int day = DateTime.Today.Day;
        int month = DateTime.Today.Month;
        int year = DateTime.Today.Year;

        // day and month are self explanatory; year is in full YYYY format
        
            Phase = MoonAge(day, month, year);

            // MoonAge only returns whole numbers from 1 to 30, so exact float comparisons work and
            // every value reaches exactly one branch.
            if (Phase == 14 || Phase == 15 || Phase == 16 || jSpawnMangager.moonSecretAccess == true)
            {
                moonSprite.SetSprite("BGO_MoonPhase-08");
            }
            else if (Phase == 1 || Phase == 30 || Phase == 29)
            {
                moonSprite.SetSprite("BGO_MoonPhase-01");
            }
            else if (Phase == 2 || Phase == 3)
            {
                moonSprite.SetSprite("BGO_MoonPhase-02");
            }
            else if (Phase == 4 || Phase == 5)
            {
                moonSprite.SetSprite("BGO_MoonPhase-03");
            }
            else if (Phase == 6 || Phase == 7)
            {
                moonSprite.SetSprite("BGO_MoonPhase-04");
            }
            else if (Phase == 8 || Phase == 9)
            {
                moonSprite.SetSprite("BGO_MoonPhase-05");
            }
            else if (Phase == 10 || Phase == 11)
            {
                moonSprite.SetSprite("BGO_MoonPhase-06");
            }
            else if (Phase == 12 || Phase == 13)
            {
                moonSprite.SetSprite("BGO_MoonPhase-07");
            }
            else if (Phase == 17 || Phase == 18)
            {
                moonSprite.SetSprite("BGO_MoonPhase-09");
            }
            else if (Phase == 19 || Phase == 20)
            {
                moonSprite.SetSprite("BGO_MoonPhase-10");
            }
            else if (Phase == 21 || Phase == 22)
            {
                moonSprite.SetSprite("BGO_MoonPhase-11");
            }
            else if (Phase == 23 || Phase == 24)
            {
                moonSprite.SetSprite("BGO_MoonPhase-12");
            }
            else if (Phase == 25 || Phase == 26)
            {
                moonSprite.SetSprite("BGO_MoonPhase-13");
            }
            else if (Phase == 27 || Phase == 28)
            {
                moonSprite.SetSprite("BGO_MoonPhase-14");
            }
    }

    private int JulianDate(int d, int m, int y) // Calculate Julian date for a given day and time
    {
        int mm, yy;
        int k1, k2, k3;
        int j;

        // Starts the year in March: for m 1 or 2, (12 - m) / 10 is 1, so January becomes month 10
        // of the previous year, while March becomes month 0.
        yy = y - (int)((12 - m) / 10);
        mm = m + 9;
        if (mm >= 12)
            mm = mm - 12;

        k1 = (int)(365.25 * (yy + 4712));
        k2 = (int)(30.6001 * mm + 0.5);
        k3 = (int)((int)((yy / 100) + 49) * 0.75) - 38;
        // 'j' for dates in Julian calendar:
        j = k1 + k2 + d + 59;
        // Day counts above 2299160 fall in the Gregorian calendar, so the century leap-day
        // correction k3 is subtracted only there.
        if (j > 2299160)
        {
            // For Gregorian calendar:
            j = j - k3; // 'j' is the Julian date at 12h UT, Julian years
        }
        return j;
    }

    float MoonAge(int d, int m, int y)
    {
        float age;
        float phase;

        int j = JulianDate(d, m, y);
        // Dividing by the synodic month of 29.53059 days and keeping the fraction gives the
        // position within the current lunar cycle.
        age = (j + 4.867f) / 29.53059f;
        age = age - Mathf.Floor(age);

        // Shifts the cycle by half of 29.53059: fraction 0 gives 14.77, floored plus one to 15;
        // fraction 0.5 gives 0, which becomes 1.
        if (age < 0.5f)
        {
            phase = age * 29.53059f + 14.765295f;
        }
        else
        {
            phase = age * 29.53059f - 14.765295f;
        }

        phase = Mathf.Floor(phase) + 1.0f;
       return phase;
    }
}
