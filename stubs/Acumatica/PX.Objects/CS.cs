// Part of the stand-in for Acumatica ERP: CS numbering sequences.
using System;
using System.Linq;
using PX.Data;
using PX.Data.BQL;

namespace PX.Objects.CS
{
    [Serializable]
    [PXCacheName("Numbering")]
    public class Numbering : IBqlTable
    {
        [PXDBString(10, IsKey = true, IsUnicode = true)]
        public virtual string NumberingID { get; set; }
        public abstract class numberingID : BqlString.Field<numberingID> { }

        [PXDBString(15, IsUnicode = true)]
        [PXDefault("<NEW>")]
        public virtual string NewSymbol { get; set; }
        public abstract class newSymbol : BqlString.Field<newSymbol> { }

        [PXDBBool]
        [PXDefault(false)]
        public virtual bool? UserNumbering { get; set; }
        public abstract class userNumbering : BqlBool.Field<userNumbering> { }

        [PXDBString(15, IsUnicode = true)]
        public virtual string LastNbr { get; set; }
        public abstract class lastNbr : BqlString.Field<lastNbr> { }
    }

    // A document's number: the numbering's new symbol at insert, its next number on persist.
    public static class AutoNumbering
    {
        private static Numbering Find(PXGraph graph, string numberingID) =>
            PXSelect<Numbering, Where<Numbering.numberingID, Equal<Required<Numbering.numberingID>>>>.Select(graph, numberingID);

        public static string GetNewNumberSymbol(PXGraph graph, string numberingID) => Find(graph, numberingID)?.NewSymbol ?? "<NEW>";

        /// <summary>
        /// Each call adds one to the trailing digits of the numbering's own LastNbr. Acumatica
        /// instead keeps last numbers in numbering sequences, each with a start date, a step and an
        /// end number.
        /// </summary>
        public static string GetNextNumber(PXGraph graph, string numberingID)
        {
            Numbering numbering = Find(graph, numberingID) ?? throw new PXException("The numbering sequence {0} cannot be found.", numberingID);
            string last = numbering.LastNbr ?? "000000";
            int digits = last.Length - last.Reverse().TakeWhile(char.IsDigit).Count();
            string tail = last.Substring(digits);
            long next = (tail.Length == 0 ? 0 : long.Parse(tail)) + 1;
            numbering.LastNbr = last.Substring(0, digits) + next.ToString().PadLeft(Math.Max(tail.Length, 1), '0');
            graph.Caches[typeof(Numbering)].Update(numbering);
            return numbering.LastNbr;
        }
    }
}
