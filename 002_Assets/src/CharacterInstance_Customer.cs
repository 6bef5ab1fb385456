/*
 * Stores the CustomerData read by customer subclasses; the setter is virtual so subclasses can
 * react.
 */
namespace SELTAVEL {
    public abstract class CharacterInstance_Customer : CharacterInstance_Human {
        protected CustomerData customer;

        public virtual void Do_SetCustomerData(CustomerData customer) {
            this.customer = customer;
        }

        public CustomerData Get_CustomerData() {
            return this.customer;
        }
    }
}
