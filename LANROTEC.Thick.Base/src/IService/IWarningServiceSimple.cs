/*
 * Add takes an error's type, code, text and ERR_STATE; the Err properties report an error with its
 * time, and Quiet is a separate command.
 */
using System;
using System.ComponentModel;
using LANROTEC.Thick.Base.Common;

namespace LANROTEC.Thick.Base.IService
{
    public interface IWarningServiceSimple : INotifyPropertyChanged
    {
        bool Enable { get; }

        void Quiet();

        void Add(byte errtype, byte errcode, string description, ERR_STATE state);

        DateTime ErrTime {get;}
        byte ErrType { get;}
        byte ErrCode { get;}
        string ErrDescription {get;}
    }
}
