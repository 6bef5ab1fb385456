using MiriNor;

namespace SELTAVEL
{
    //--------------------------------------------------

    public class MortgageUI : Singleton<MortgageUI>
    {

    }
}
