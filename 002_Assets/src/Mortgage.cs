/*
 * Tracks a credit line through three phases: Open, where money is drawn; Repaying, where a weekly
 * annuity is paid off; and Closed. Every value lives in a savable field that is persisted under
 * the "mortgage" key. Callers draw funds with Do_PayWithMortgage while the mortgage is Open.
 * Get_ShouldStartRepaying is polled until the open period ends, which switches the phase.
 * Do_WeeklyPayments is then called daily and only acts on the fixed payment weekday. Once the
 * balance is zero, Do_MarkAsClosed records the payoff day. The current day always comes from
 * TimeManager.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    //--------------------------------------------------

    public class Mortgage : ReadWriteSaveData
    {
        /// <summary>
        /// Key that Get_DataKey returns; the save system stores this object under it.
        /// </summary>
        public const string dataKey = "mortgage";

        public int AmountTotal => amountTotal.value;
        public Percentage InterestPerYear => interestPerYear.Percentage;
        public MortgageType MortgageType => mortgageType.EnumValue;

        public MortgagePhase MortgagePhase => mortgagePhase.EnumValue;
        public int StartDay => startDay.value;
        public int OpenPeriodInWeeks => openPeriodInWeeks.value;
        //open phase
        public int AmountUsed => amountUsed.value;
        /// <summary>
        /// Credit still available in the Open phase; for example, a total of 5000 with 1200 used
        /// leaves 3800.
        /// </summary>
        public int AmountLeft => AmountTotal - AmountUsed;

        //repay phase
        public int PaymentPeriodInWeeks => paymentPeriodInWeeks.value;
        public int PaymentDayOfTheWeek => paymentDayOfTheWeek.value; //paying day of the week cant change
        public int AmountToRepay => amountToRepay.value;
        public int PaymentStartDay => paymentStartDay.value;
        public int PayedOffOnDay => payedOffOnDay.value;

        //

        private SavableInt amountTotal = new SavableInt("amount_total");
        private SavablePercentage interestPerYear = new SavablePercentage("interest");

        private SavableEnum<MortgageType> mortgageType = new SavableEnum<MortgageType>("type");

        //

        private SavableEnum<MortgagePhase> mortgagePhase = new SavableEnum<MortgagePhase>("phase");
        private SavableInt startDay = new SavableInt("day_start");
        private SavableInt openPeriodInWeeks = new SavableInt("duration_open");

        //open phase
        private SavableInt amountUsed = new SavableInt("amount_used");

        //repay phase
        private SavableInt paymentPeriodInWeeks = new SavableInt("duration_payment");
        private SavableInt paymentDayOfTheWeek = new SavableInt("payment_dayoftheweek");
        private SavableInt amountToRepay = new SavableInt("amount_torepay");
        private SavableInt paymentStartDay = new SavableInt("day_paymentstart");
        private SavableInt payedOffOnDay = new SavableInt("day_payedoff");

        //--------------------------------------------------

        public Mortgage()
        { }

        /// <summary>
        /// Starts in the Open phase with nothing drawn or owed. The payment start day is an
        /// estimate; for example, start day 10 with a 4-week open period gives day 38.
        /// Do_MarkAsRepaying overwrites it with the day repaying actually begins.
        /// </summary>
        public Mortgage(int amount, Percentage interestPerYear, MortgageType mortgageType, int startDay, int openPeriodInWeeks, int paymentPeriodInWeeks)
        {
            this.amountTotal.value = amount;
            this.interestPerYear.Percentage = interestPerYear;
            this.mortgageType.EnumValue = mortgageType;

            this.mortgagePhase.EnumValue = MortgagePhase.Open;
            this.startDay.value = startDay;
            this.openPeriodInWeeks.value = openPeriodInWeeks;
            this.amountUsed.value = 0;

            this.paymentPeriodInWeeks.value = paymentPeriodInWeeks;
            this.amountToRepay.value = 0;
            this.paymentStartDay.value = startDay + openPeriodInWeeks * 7;
            this.payedOffOnDay.value = 0;
        }

        public override string Get_DataKey()
        {
            return dataKey;
        }

        public int Get_WeekAnnuity()
        {
            // Uses AmountTotal, which Do_MarkAsRepaying replaces with the amount actually drawn,
            // so in the Repaying phase this is the installment on the borrowed sum.
            return Get_WeekAnnuity(Get_WeeklyInterest(InterestPerYear), PaymentPeriodInWeeks, AmountTotal);
        }

        /// <summary>
        /// This is not a pure query: once the open period has run out, it switches the phase and
        /// returns true, even when the switch closes the mortgage because nothing was drawn.
        /// </summary>
        public bool Get_ShouldStartRepaying()
        {
            // Only the Open phase can move on; every other phase answers false.
            if (this.MortgagePhase == MortgagePhase.NONE) return false;
            if (this.MortgagePhase == MortgagePhase.Repaying) return false;
            if (this.MortgagePhase == MortgagePhase.Closed) return false;

            // The open period ends on StartDay + OpenPeriodInWeeks * 7; for example, start day 10
            // with 2 weeks returns true from day 24 onward.
            if (Singleton<TimeManager>.Instance.CurrentDay < StartDay + OpenPeriodInWeeks * 7) return false;
            Do_MarkAsRepaying();
            return true;
        }

        /// <summary>
        /// Both outputs start at zero and stay zero unless today matches the payment weekday. The
        /// interest is reported, but it is never subtracted from the balance; only the principal
        /// part reduces AmountToRepay.
        /// </summary>
        public void Do_WeeklyPayments(int dayOfTheWeek, out int payment, out int interest)
        {
            payment = 0;
            interest = 0;
            if (this.MortgagePhase == MortgagePhase.NONE || this.MortgagePhase == MortgagePhase.Closed) return;
            if (PaymentDayOfTheWeek != dayOfTheWeek) return;

            var weeklyInterest = Get_WeeklyInterest(InterestPerYear);
            // Interest on the outstanding balance for one week, with any fraction rounded up.
            interest = Get_WeeklyInterest(weeklyInterest, AmountToRepay);

            // In the Open phase, interest on the drawn amount is reported, but no principal is
            // paid and the balance is unchanged.
            if (this.MortgagePhase == MortgagePhase.Open) return;

            // The annuity is based on AmountTotal, not the shrinking balance, so the weekly
            // installment stays constant; as the debt falls, the interest share drops and the
            // principal share grows.
            var weeklyRepay = Get_WeekAnnuity(weeklyInterest, PaymentPeriodInWeeks, AmountTotal);

            payment = weeklyRepay - interest;
            // Caps the final payment at what is left. Reaching zero does not change the phase
            // here; Do_MarkAsClosed must be called for that.
            if (payment > AmountToRepay) payment = AmountToRepay;
            amountToRepay.value -= payment;
        }

        public void Do_MarkAsRepaying()
        {
            // Only acts on an Open mortgage, so repeated calls do nothing.
            if (this.MortgagePhase != MortgagePhase.Open) return;

            // AmountToRepay is also zero here, because Do_PayWithMortgage and the constructor keep
            // it equal to AmountUsed during the Open phase, so the close is guaranteed to go
            // through.
            if (AmountUsed == 0)
            {
                Do_MarkAsClosed();
                return;
            }
            var today = Singleton<TimeManager>.Instance.CurrentDay;
            this.mortgagePhase.EnumValue = MortgagePhase.Repaying;
            // Fixes the payment weekday to today's; for example, day 38 gives weekday 3, and every
            // later payment falls on that weekday.
            this.paymentDayOfTheWeek.value = today % 7;
            // Shrinks the total to the amount drawn, so Get_WeekAnnuity spreads only the borrowed
            // sum over the payment period.
            this.amountTotal.value = AmountUsed;
            this.amountToRepay.value = AmountUsed;
            this.paymentStartDay.value = today;
        }

        public void Do_MarkAsClosed()
        {
            if (this.MortgagePhase == MortgagePhase.Closed) return;

            // Refuses to close while any debt remains, leaving the phase unchanged.
            if (AmountToRepay != 0) return;

            this.mortgagePhase.EnumValue = MortgagePhase.Closed;
            this.payedOffOnDay.value = Singleton<TimeManager>.Instance.CurrentDay;
        }

        /// <summary>
        /// Draws from the credit line and raises the owed balance by the same amount. It only works
        /// in the Open phase.
        /// </summary>
        public void Do_PayWithMortgage(int amount)
        {
            if (this.MortgagePhase != MortgagePhase.Open)
            {
                Debug.LogError($"Mortgage is not open: {this.MortgagePhase}");
                return;
            }
            if (amount > AmountLeft)
            {
                Debug.LogError($"Not enough money left in mortgage: {amount} > {AmountLeft}");
                // An overdraw is logged and then clamped to what is left instead of being
                // rejected; for example, asking for 500 with 300 left draws 300.
                amount = AmountLeft;
            }

            amountUsed.value += amount;
            amountToRepay.value += amount;
        }

        //--------------------------------------------------

        public static int Get_WeeklyInterest(Percentage weeklyInterest, int debtLeft)
        {
            // Multiplies the balance by the weekly rate and rounds any fraction of a unit up.
            return Mathf.CeilToInt(debtLeft * weeklyInterest.PercentageValue);
        }
        public static int Get_WeekAnnuity(Percentage weeklyInterest, int durationInWeeks, int totalDebt)
        {
            float r = weeklyInterest.PercentageValue;
            int n = durationInWeeks;
            // With no interest, the debt is split evenly and rounded up; for example, 1000 over 8
            // weeks is 125, and 1000 over 3 weeks is 334.
            if (r == 0f) return Mathf.CeilToInt((float)totalDebt / n);
            // Annuity formula: rate / (1 - (1 + rate)^-weeks) times the debt, with the result
            // rounded up to whole units.
            return Mathf.CeilToInt(r / (1 - Mathf.Pow(1 + r, -n)) * totalDebt);
        }

        public static Percentage Get_WeeklyInterest(Percentage yearlyInterest)
        {
            // Works on a new Percentage built from the yearly points, so the caller's value is
            // left alone.
            Percentage roundedWeeklyPercentage = new Percentage(yearlyInterest.PointsValue);

            // Divides the yearly points by 16 and rounds to the nearest whole point; for example,
            // 80 gives 5, and 100 gives 6.25, which rounds to 6.
            roundedWeeklyPercentage.PointsValue = Mathf.RoundToInt(roundedWeeklyPercentage.PointsValue / 16f);
            return roundedWeeklyPercentage;
        }
    }
}
