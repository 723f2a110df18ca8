/*
 * Holds password cells and checks a password against a level; Authorize reports OK, wrong level or
 * wrong password.
 */
using System.ComponentModel;
using System.Collections.Generic;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IPasswordService : INotifyPropertyChanged
    {
        List<PasswordCell> PWs { get; }
       
        AUTHORIZE_RESULT Authorize(string pw, int level);

        void Apply();
    }
}
