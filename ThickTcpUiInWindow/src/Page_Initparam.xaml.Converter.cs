/*
 * Binds the DATAVALIDSRC and FilmVSRC enums to checked states through the shared generic enum
 * converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.Common;
namespace ThickTcpUiInWindow
{
    public class DataValidSrcConverter : Converter.EnumToIsCheckedConverter<DATAVALIDSRC>
    {
    }
    public class FilmVSRCConverter : Converter.EnumToIsCheckedConverter<FilmVSRC>
    {
    }
}
