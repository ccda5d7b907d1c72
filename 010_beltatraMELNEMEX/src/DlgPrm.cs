using System;

namespace beltatra.MELNEMEX
{
    /// <summary>
    /// Структура параметров блоков вызова
    /// </summary>
    internal struct DlgPrm
	{
		internal DlgMode  dlgMode;
		internal BackupMode archStgMode;
		internal BackupMode clearStgMode;
		internal BackupMode clearDirMode;
        internal DateTime archStgDate;
        internal DateTime clearStgDate;
        internal DateTime clearDirDate;
        internal bool synchro;

        /// <summary>
        /// Разбор параметров блоков вызова 
        /// </summary>
        /// <param name="prm">Строка с параметрами блоков вызова в формате arcStgMode#cleanStgMode#cleanDirMode#synchro</param>
        internal void setPrm(String prm)
        {
            // Every call restarts all three dates at the current time, since the saved line
            // carries no dates; only the modes and the flag survive a save and reload.
            archStgDate=clearStgDate=clearDirDate=DateTime.Now;

            archStgMode=clearStgMode=clearDirMode=BackupMode.ASK;
            this.synchro = false;
            String[] p = prm.Split("#".ToCharArray());
            // With fewer than four fields the "ask" defaults set above stay in place, so a blank
            // or truncated line is tolerated. Fields past the fourth are ignored.
            if (p.Length < 4) return;
            archStgMode = (BackupMode)Convert.ToInt32(p[0]);
            clearStgMode = (BackupMode)Convert.ToInt32(p[1]);
            clearDirMode = (BackupMode)Convert.ToInt32(p[2]);
            // Only the exact text "1" turns synchronisation on; "true", " 1" or any other value
            // leaves it off.
            this.synchro = p[3] == "1" ? true : false;
        }

        /// <summary>
        /// Формирование строки последних параметров
        /// </summary>
        /// <returns>Строка в формате arcStgMode#cleanStgMode#cleanDirMode#synchro</returns>
        public override String ToString()
        {
            // Modes are written as integers and the flag as 1 or 0, the form setPrm reads back, so
            // "0#2#1#1" makes the round trip.
            return String.Format("{0}#{1}#{2}#{3}", (int)this.archStgMode, (int)this.clearStgMode, (int)this.clearDirMode,this.synchro?1:0);
        }
    }
}
