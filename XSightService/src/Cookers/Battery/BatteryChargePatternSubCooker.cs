/*
 * Classifies unplug events over the period into bad, optimal and spot charges and packs the three
 * counts into one integer. A charger counts as connected when plugged is above 1. Reaching level
 * 100 while plugged starts an overcharge, and its start time is persisted in global settings so
 * that the constructor can restore an overcharge spanning cooking periods. At unplug, an
 * overcharge longer than 30 minutes counts as bad, a shorter one as optimal, and a charge that
 * never reached 100 as spot.
 */
using DataStore;
using DataStore.CollectorRaws;
using System;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Battery
{
    class BatteryChargePatternSubCooker : IBatteryCooker, ISubCooker<int>
    {
        public const string NAME = "battery_charge_pattern";

        private bool isPlugged = false;
        private long overChargedStartTime;
        private bool isOvercharged;
        private int badCount = 0;
        private int optimalCount = 0;
        private int spotCount = 0;

        private const string BATTERY_LAST_OVER_CHARGE_TIME = "BatteryLastOverChargeTime";

        public BatteryChargePatternSubCooker(TimePeriod timePeriod)
        {
            BatteryRaw? prevBatteryRaw = GetRawBeforeOrAt(timePeriod.startTime);
            if (prevBatteryRaw != null)
            {
                // The plugged state carries over from the last sample before the period, so an
                // unplug early in the period can still be counted.
                isPlugged = prevBatteryRaw.plugged > 1;
            }

            overChargedStartTime = GetLastOverCharge();
            // A nonzero stored start time marks an overcharge that no unplug has ended yet.
            isOvercharged = overChargedStartTime != 0;
        }

        public void ProcessRaw(BatteryRaw batteryRaw)
        {
            CalculateBatteryPattern(batteryRaw);
        }

        public int GetAggregate()
        {
            // Each count gets four bits: bad from bit 0, spot from bit 4, optimal from bit 8. For
            // example, bad 2, spot 3 and optimal 1 give 2 + 48 + 256 = 306. A count of 16 or more
            // carries into the next field.
            return badCount + (spotCount << 4) + (optimalCount << 8);
        }

        private void CalculateBatteryPattern(BatteryRaw batteryRaw)
        {
            if (batteryRaw.plugged > 1)
            {
                UpdatePatternOnPlug(batteryRaw);
            }
            else
            {
                UpdatePatternOnUnplug(batteryRaw);
                // Clears the persisted start on unplug, so a later period does not resume an
                // overcharge that has already ended.
                if (overChargedStartTime != 0)
                {
                    SetLastOverCharge(0);
                    overChargedStartTime = 0;
                }
            }
        }

        private void UpdatePatternOnPlug(BatteryRaw batteryRaw)
        {
            // Only the first full reading starts the timer; later full samples keep the original
            // start.
            if (batteryRaw.level == 100 && !isOvercharged)
            {
                isOvercharged = true;
                overChargedStartTime = batteryRaw.time;
                SetLastOverCharge(overChargedStartTime);
            }

            isPlugged = true;
        }

        private void UpdatePatternOnUnplug(BatteryRaw batteryRaw)
        {
            if (isOvercharged)
            {
                // Example: full at 10:00 and unplugged at 10:45 is 45 minutes, more than 30, so
                // bad; unplugged at 10:20 is optimal.
                if (batteryRaw.time - overChargedStartTime > TimeSpan.FromMinutes(30).TotalMilliseconds)
                {
                    badCount++;
                }
                else
                {
                    optimalCount++;
                }

                isOvercharged = false;
            }
            else if (isPlugged)
            {
                // Counted once per plugged-to-unplugged transition; consecutive unplugged samples
                // add nothing because isPlugged is already false.
                spotCount++;
            }

            isPlugged = false;
        }

        private static BatteryRaw? GetRawBeforeOrAt(long time)
        {
            using XSightDbContext context = new();
            return context.BatteryRaws.GetRawBeforeOrAt(time);
        }

        private static long GetLastOverCharge()
        {
            using XSightDbContext context = new();
            return Convert.ToInt64(context.GlobalSettingsRaws.Get(BATTERY_LAST_OVER_CHARGE_TIME, 0.ToString()));
        }

        private static void SetLastOverCharge(long time)
        {
            using XSightDbContext context = new();
            context.GlobalSettingsRaws.Put(BATTERY_LAST_OVER_CHARGE_TIME, time.ToString());
        }
    }
}
