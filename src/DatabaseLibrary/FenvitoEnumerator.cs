namespace DatabaseLibrary
{
   public  class FenvitoEnumerator : ZDT_Enumerator
   {
       public FenvitoEnumerator(FenvitoDataTable ZDT)
           : base(ZDT)
       {
         //empty
       }
       /// <summary>
       /// Gets the object stored in the current row of the table
       /// </summary>
       public override object Current
       {
           get
           {
               // The base enumerator yields rows; a cast failure here means the table holds rows
               // that are not FenvitoDataRow.
               FenvitoDataRow ZDR = (FenvitoDataRow)base.Current;
               // Returns the value in the row's object column rather than the row itself.
               return ZDR[ZDR.ObjektIndex];
           }
       }
   }
}
