/*
 * Holds the worst complaint found so far for one customer, along with its message and strike
 * count. Do_CheckReplace accepts a new complaint only when its enum value is strictly higher.
 * Strikes are either summed across every call or kept from the complaint currently held.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class CustomerComplaint
    {
        public CustomerData customer;
        public ComplaintType complaintType;
        public LocString complaint;
        public int strikes;

        public CustomerComplaint ()
        {
            this.customer = null;
            this.complaintType = ComplaintType.NONE;
            this.complaint = new LocString();
            this.strikes = 0;
        }
        public CustomerComplaint (CustomerData customer, ComplaintType complaintType, LocString complaint, int strikes)
        {
            this.customer = customer;
            this.complaintType = complaintType;
            this.complaint = complaint;
            this.strikes = strikes;
        }

        public bool Get_IsComplaintWorse (ComplaintType otherComplaintType)
        {
            return (int)otherComplaintType > (int)this.complaintType;
        }
        public bool Do_CheckReplace (ComplaintType otherComplaintType, LocString otherComplaint, int otherStrikes, bool additiveStrikes = false)
        {
            // Additive strikes are summed even when the complaint itself isn't replaced.
            if (additiveStrikes)
            {
                this.strikes += otherStrikes;
            }

            if (!this.Get_IsComplaintWorse(otherComplaintType))
            {
                return false;
            }

            this.complaintType = otherComplaintType;
            this.complaint = otherComplaint;

            // Otherwise strikes follow the chosen complaint. Example: replacing a 1-strike
            // complaint with a worse 2-strike one leaves 2.
            if (!additiveStrikes)
            {
                this.strikes = otherStrikes;
            }

            return true;
        }
    }
}
