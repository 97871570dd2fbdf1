/*
 * Defines the _SSDBG_ symbol for this file only and declares seven kinds by which a tree view item
 * is classified.
 */
#define _SSDBG_
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;


using System.Drawing.Printing;
using System.Runtime.CompilerServices;

using Stimulsoft.Client.Designer;
using Stimulsoft.Report.Export;
using Stimulsoft.Report;


namespace Reports
{
    public enum treeViewItemType
    {
        /// <summary>
        /// As the first member it equals zero, the value of any treeViewItemType that is never
        /// assigned.
        /// </summary>
        tvitNone,
        tvitMixed,
        tvitFolder,
        tvitTag,
        tvitTagArchiving,
        tvitFileAdd,
        tvitFile
    }
}
