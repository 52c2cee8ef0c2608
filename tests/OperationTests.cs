using Xunit;

namespace Tests
{
    public class OperationTests
    {
        public OperationTests() => Db.Fresh();

        [Fact]
        public void ReceiptNoticeNoteHoldsTheMaterialCodesOfItsLines()
        {
            Db.Insert("T_BD_MATERIAL", "FMATERIALID,FNUMBER", 1, "A01", 2, "B02");
            Db.Insert("T_PUR_Receive", "FID,FNOTE", 7, "old");
            Db.Insert("T_PUR_ReceiveEntry", "FENTRYID,FID,FMATERIALID", 1, 7, 1, 2, 7, 2);

            Db.Run("HZWLBM", "Id=7");

            Assert.Equal("A01;B02;", Db.Scalar("select FNOTE from T_PUR_Receive where FID = 7"));
        }
    }
}
