/*
 * Holds one binding between a project variable, known by its ID and optionally by reference, and a
 * named report variable, together with processing type, period, argument, active and dynamic
 * settings. It renders those settings as lowercase localized words through common_var.Lang and
 * writes request packets into a tcpclient. It saves and loads itself with a binary writer and
 * reader, and loading depends on common_var.currentSummary. ChangeRepColType goes through the
 * owning report to the Stimulsoft data source and retypes the matching column.
 */
using System;
using System.IO;
using Stimulsoft.Report.Dictionary;

namespace ssclib
{
    public class link
    {
        /// <summary>
        /// The owning report is used only by ChangeRepColType; if it is null, that method does
        /// nothing.
        /// </summary>
        private report Owner;

        public long ProjectVarID;
        public variable ProjectVar;
        public string ReportVarName;
        public Byte ProcessingType;
        public int Period;
        public Byte Argument;
        public bool Active;
        public bool IsDynamic;

        // конструктор
        public link(report AOwner, long AProjectVarID, string AReportVarName, bool ADynamic)
        {
            // ProjectVar stays null here; the variable can be resolved later from the ID through
            // getProjectVar. The defaults are exact value, value argument, period 1 and active.
            this.Owner = AOwner;
            this.ProjectVar = null;
            this.ProjectVarID = AProjectVarID;
            this.ReportVarName = AReportVarName;
            this.ProcessingType = (byte)common_const.TCfgProcessingType.ptExactValue;
            this.Argument = (byte)common_const.TCfgArgument.argValue;
            this.Period = 1;
            this.Active = true;
            this.IsDynamic = ADynamic;
        }

        public link(report AOwner, variable AProjectVar, string AReportVarName, bool ADynamic)
        {
            // These are the same defaults as the ID constructor, but the ID is taken from the
            // given variable, so AProjectVar must not be null.
            this.Owner = AOwner;
            this.ProjectVar = AProjectVar;
            this.ProjectVarID = AProjectVar.ID;
            this.ReportVarName = AReportVarName;
            this.ProcessingType = (byte)common_const.TCfgProcessingType.ptExactValue;
            this.Argument = (byte)common_const.TCfgArgument.argValue;
            this.Period = 1;
            this.Active = true;
            this.IsDynamic = ADynamic;
        }

        // получить ссылку на переменную, которую указывает линк
        // в случае успеха возвращает найденной переменной, в противном случае - NULL
        public variable getProjectVar()
        {
            // The variable is looked up again on every call, and the result is not stored in
            // ProjectVar.
            return common_var.FindProjectVariableByID(this.ProjectVarID);
        }

        // получить строковое представление типа линка (Normal - Обычная, Dynamic - Динамическая)
        public string DynamicAsStr()
        {
            if (this.IsDynamic)
            {
                return common_var.Lang.StrLower(common_const.phDynamic);
            }
            else
            {
                return common_var.Lang.StrLower(common_const.phNormal);
            }
        }

        // получить строковое представление аргументов обработки линка: Current - Текущая, Avg - Среднее, ...
        public string ProcTypeAsStr()
        {
            // Each known processing type maps to one phrase. The accurate difference joins two
            // phrases as "difference (exact)", and any unlisted byte, for example one read from
            // newer data, shows "---".
            switch (ProcessingType)
            {
                case (byte)common_const.TCfgProcessingType.ptAverage:
                    return common_var.Lang.StrLower(common_const.phAverage);
                case (byte)common_const.TCfgProcessingType.ptFirstValue:
                    return common_var.Lang.StrLower(common_const.phFirstValue);
                case (byte)common_const.TCfgProcessingType.ptLastValue:
                    return common_var.Lang.StrLower(common_const.phLastValue);
                case (byte)common_const.TCfgProcessingType.ptMaxValue:
                    return common_var.Lang.StrLower(common_const.phMaximum);
                case (byte)common_const.TCfgProcessingType.ptMinValue:
                    return common_var.Lang.StrLower(common_const.phMinimum);
                case (byte)common_const.TCfgProcessingType.ptIntegral:
                    return common_var.Lang.StrLower(common_const.phIntegral);
                case (byte)common_const.TCfgProcessingType.ptInterpolation:
                    return common_var.Lang.StrLower(common_const.phInterpolation);
                case (byte)common_const.TCfgProcessingType.ptExactValue:
                    return common_var.Lang.StrLower(common_const.phExact);
                case (byte)common_const.TCfgProcessingType.ptOnCounterValue:
                    return common_var.Lang.StrLower(common_const.phOnCount);
                case (byte)common_const.TCfgProcessingType.ptOffCounterValue:
                    return common_var.Lang.StrLower(common_const.phOffCount);
                case (byte)common_const.TCfgProcessingType.ptOnTimer:
                    return common_var.Lang.StrLower(common_const.phOnTime);
                case (byte)common_const.TCfgProcessingType.ptOffTimer:
                    return common_var.Lang.StrLower(common_const.phOffTime);
                case (byte)common_const.TCfgProcessingType.ptDifferenceAccurate:
                    return common_var.Lang.StrLower(common_const.phDifference) + " (" + common_var.Lang.StrLower(common_const.phExact) + ")";
                case (byte)common_const.TCfgProcessingType.ptDifference:
                    return common_var.Lang.StrLower(common_const.phDifference);
                default:
                    return ("---");
            }
        }

        // получить строковое представление аргументов обработки линка: Value - Значение, Timestamp - Метка времени
        public string ArgumentAsStr()
        {
            // Only quality, timestamp and value have names; any other byte shows "---".
            switch (Argument)
            {
                case (byte)common_const.TCfgArgument.argQuality:
                    return common_var.Lang.StrLower(common_const.phQuality);
                case (byte)common_const.TCfgArgument.argTimestamp:
                    return common_var.Lang.StrLower(common_const.phTimestamp);
                case (byte)common_const.TCfgArgument.argValue:
                    return common_var.Lang.StrLower(common_const.phValue);
                default:
                    return ("---");
            }
        }

        // выполняется при запросе свойств по линку, формирует пакет в переданный объект tcpclient
        public void GetQuery(ref tcpclient AClient)
        {
            // The order of these writes is the packet layout, so reordering them changes what is
            // sent.
            AClient.Write(this.ProjectVarID);
            AClient.Write(this.ReportVarName);
            AClient.Write(this.IsDynamic);
        }

        // выполняется при запросе значения по линку, формирует пакет в переданный объект tcpclient
        // также добавлен номер колонки в виде числа целый
        public void GetQueryColumn(int AColNum, ref tcpclient AClient)
        {
            // Unlike GetQuery, this adds the column number in front and appends processing type
            // and period; Argument and Active are not sent.
            AClient.Write(AColNum);
            AClient.Write(this.ProjectVarID);
            AClient.Write(this.ReportVarName);
            AClient.Write(this.IsDynamic);
            AClient.Write(this.ProcessingType);
            AClient.Write(this.Period);
        }

        public void Load(ref BinaryReader AReader)
        {
            // The read order must mirror Save field for field, or every later field is misread.
            this.ProjectVarID = AReader.ReadInt64();
            this.ReportVarName = common_var.ReadStr(ref AReader);
            this.ProcessingType = AReader.ReadByte();
            this.Period = AReader.ReadInt32();
            this.Argument = AReader.ReadByte();

            // currentSummary works as a format threshold. Active is present only above 2200006 and
            // IsDynamic only above 2200007, and for older data these fields keep their current
            // values, which are true and the constructor argument.
            if (common_var.currentSummary > 2200006)
            {
                this.Active = AReader.ReadBoolean();
            }

            if (common_var.currentSummary > 2200007)
            {
                this.IsDynamic = AReader.ReadBoolean();
            }
        }

        /// <summary>
        /// Both flags are always written, so saved data has the newest layout, and Load reads all
        /// of it only when currentSummary is above 2200007.
        /// </summary>
        public void Save(ref BinaryWriter AWriter)
        {
            AWriter.Write(this.ProjectVarID);
            common_var.WriteStr(ref AWriter, this.ReportVarName);
            AWriter.Write(this.ProcessingType);
            AWriter.Write(this.Period);
            AWriter.Write(this.Argument);
            AWriter.Write(this.Active);
            AWriter.Write(this.IsDynamic);
        }

        // изменение типизации переменных
        public void ChangeRepColType(System.Type AType)
        {

            if (Owner == null)
            {
                return;
            }

            // A local copy is needed because FindSourceByLink takes its argument by ref, and
            // "this" cannot be passed by ref in a class.
            link link = this;

            source tmpSrc = this.Owner.FindSourceByLink(ref link);

            if (tmpSrc == null)
            {
                return;
            }
            
            // Each missing step (owner, source, data source or column) ends quietly with no change
            // made.
            StiDataSource tmpDataSource = tmpSrc.GetStiDataSource();

            if (tmpDataSource == null)
            {
                return;
            }

            // The data column is matched by ReportVarName, so renaming the report variable breaks
            // this lookup.
            StiDataColumn tmpColumn = tmpDataSource.Columns[link.ReportVarName];
            if (tmpColumn == null)
            {
                return;
            }

            tmpColumn.Type = AType;
        } // ChangeRepColType()
    }
}
