/*
 * Motor kind set through IQuaviVoService.MotorType; a default-initialized MOTORTYPE is NULL, since
 * it is member zero.
 */
namespace LANROTEC.Thick.Base.Common
{
    //电机的类型，变频电机或伺服电机
    public enum MOTORTYPE
    {
        NULL,
        VF0,
        SERVO,
        FlIMONLY
    }
}
