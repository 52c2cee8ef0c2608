/*
 * Runs four operations on one bill or material set each and reads back the field they write. The
 * receipt notice and the delivery notice get their lines' material codes in the note, and the
 * sales contract gets its lines' material group codes. Price list entries of disabled materials
 * get an expiry date. Each test starts from an emptied database.
 */
using System;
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
            // The note starts as old, and the expected value replaces it with each code followed
            // by a semicolon.
            Db.Insert("T_PUR_Receive", "FID,FNOTE", 7, "old");
            Db.Insert("T_PUR_ReceiveEntry", "FENTRYID,FID,FMATERIALID", 1, 7, 1, 2, 7, 2);

            Db.Run("HZWLBM", "Id=7");

            Assert.Equal("A01;B02;", Db.Scalar("select FNOTE from T_PUR_Receive where FID = 7"));
        }

        [Fact]
        public void DeliveryNoticeNoteHoldsTheMaterialCodesOfItsLines()
        {
            Db.Insert("T_BD_MATERIAL", "FMATERIALID,FNUMBER", 1, "A01", 2, "B02");
            Db.Insert("T_SAL_DELIVERYNOTICE", "FID,FNOTE", 8, "");
            Db.Insert("T_SAL_DELIVERYNOTICEENTRY", "FENTRYID,FID,FMATERIALID", 1, 8, 1, 2, 8, 2);

            Db.Run("HZWLBMFH", "Id=8");

            Assert.Equal("A01;B02;", Db.Scalar("select FNOTE from T_SAL_DELIVERYNOTICE where FID = 8"));
        }

        [Fact]
        public void SalesContractHoldsTheGroupCodesOfItsLinesWithAnEmptyOneForNoGroup()
        {
            Db.Insert("T_BD_MATERIALGROUP", "FID,FNUMBER", 50, "G1");
            // C03 has no group and adds an empty code, so the expected value ends in two
            // semicolons.
            Db.Insert("T_BD_MATERIAL", "FMATERIALID,FNUMBER,FMATERIALGROUP", 1, "A01", 50, 2, "B02", 50, 3, "C03", null);
            Db.Insert("T_CRM_CONTRACT", "FID", 9);
            Db.Insert("T_CRM_CONTRACTENTRY", "FENTRYID,FID,FMATERIALID", 1, 9, 1, 2, 9, 2, 3, 9, 3);

            Db.Run("HZWLFZBMHT", "Id=9");

            Assert.Equal("G1;G1;;", Db.Scalar("select FWLFZBMHJ from T_CRM_CONTRACT where FID = 9"));
        }

        [Fact]
        public void DisabledMaterialsExpireTheirPriceListEntriesYesterday()
        {
            DateTime later = new DateTime(2099, 1, 1);
            Db.Insert("T_SAL_PRICELISTENTRY", "FENTRYID,FID,FMATERIALID,FEXPRIYDATE", 1, 1, 11, later, 2, 2, 12, later, 3, 1, 13, later);

            // The materials are listed comma-separated. Materials 11 and 12 sit in different price
            // lists and both must get yesterday's date, while 13 keeps 2099.
            Db.Run("WLJY", "Id=11,12");

            // PostgreSQL's count(*) is a bigint, read back as a long, hence 2L.
            Assert.Equal(2L, Db.Scalar("select count(*) from T_SAL_PRICELISTENTRY where FMATERIALID in (11, 12) and FEXPRIYDATE = $1", DateTime.Today.AddDays(-1)));
            Assert.Equal(later, Db.Scalar("select FEXPRIYDATE from T_SAL_PRICELISTENTRY where FMATERIALID = 13"));
        }
    }
}
