/*
 * Outcome of IPasswordService.Authorize; ERROR_LEVEL1 equals ERR_LEVEL and ERROR_LEVEL2 equals
 * ERR_PW.
 */
namespace LANROTEC.Thick.Base.IService
{
    public enum AUTHORIZE_RESULT { OK, ERR_LEVEL, ERR_PW, ERROR_LEVEL1 = ERR_LEVEL, ERROR_LEVEL2 = ERR_PW }
}
