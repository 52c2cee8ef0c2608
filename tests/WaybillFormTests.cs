/*
 * Drives the GetDzmd form logic, which fills a waybill row from a source order number and carrier.
 * The constructor seeds one outbound bill, XSCK001, whose customer, delivery location, contact and
 * salesman links resolve to names, phones and an address. Each test compares the field assignments
 * Db.Run returns as "row:" lines.
 */
using Xunit;

namespace Tests
{
    public class WaybillFormTests
    {
        public WaybillFormTests()
        {
            Db.Fresh();
            Db.Insert("T_BD_CUSTOMER_L", "FCUSTID,FNAME,FLOCALEID", 1, "客户甲", 2052, 2, "客户乙", 2052);
            // Location 10 leads to contact 20 and location 11 to contact 21, whose mobiles and
            // names come from the two contact tables.
            Db.Insert("T_BD_CUSTLOCATION", "FENTRYID,FADDRESS,FTCONTACT", 10, "上海路1号", 20, 11, "北京路2号", 21);
            Db.Insert("T_BD_COMMONCONTACT", "FCONTACTID,FMOBILE", 20, "13900000000", 21, "13900000001");
            Db.Insert("T_BD_COMMONCONTACT_L", "FCONTACTID,FNAME,FLOCALEID", 20, "李雷", 2052, 21, "王芳", 2052);
            // Salesman 30 resolves through staff 40 to employee 50, giving the sender's name and
            // mobile; salesman 31 follows 41 and 51.
            Db.Insert("V_BD_SALESMAN", "FID,FSTAFFID", 30, 40, 31, 41);
            Db.Insert("T_BD_STAFF", "FSTAFFID,FEmpInfoId", 40, 50, 41, 51);
            Db.Insert("T_HR_EMPINFO", "FID,FMOBILE", 50, "13700000000", 51, "13700000001");
            Db.Insert("T_HR_EMPINFO_L", "FID,FNAME,FLOCALEID", 50, "韩梅梅", 2052, 51, "张伟", 2052);
            Db.Insert("T_SAL_OUTSTOCK", "FID,FBILLNO,FCUSTOMERID,F_kd_Base1,FSALESMANID", 1, "XSCK001", 1, 10, 30);
        }

        [Fact]
        public void ShunfengRowGetsReceiverAndSenderFromTheOutboundBill()
        {
            // For shunfeng the receiver is the contact name, a space, then the customer name.
            Assert.Equal(new[]
            {
                "row: FSourceOrderNO=XSCK001", "row: FKuaidiCompany=shunfeng", "row: FReceiver=李雷 客户甲", "row: FReceiverPhone=13900000000",
                "row: FToAddress=上海路1号", "row: FSender=韩梅梅", "row: FSenderPhone=13700000000"
            }, Db.Run("GetDzmd", "FSourceOrderNO=XSCK001", "FKuaidiCompany=shunfeng", "BarItemKey=tbButtonts"));
        }

        [Fact]
        public void InvoiceWinsAndOtherNumbersOrButtonsLeaveTheRow()
        {
            // A sales invoice with the same bill number points at customer 2, location 11 and
            // salesman 31, and its data replaces the outbound bill's; with yuantong the receiver
            // is the contact name alone.
            Db.Insert("T_IV_SALESIC", "FID,FBILLNO,FCUSTOMERID,F_kd_Base,FSALEERID", 2, "XSCK001", 2, 11, 31);
            Assert.Equal(new[]
            {
                "row: FSourceOrderNO=XSCK001", "row: FKuaidiCompany=yuantong", "row: FReceiver=王芳", "row: FReceiverPhone=13900000001",
                "row: FToAddress=北京路2号", "row: FSender=张伟", "row: FSenderPhone=13700000001"
            }, Db.Run("GetDzmd", "FSourceOrderNO=XSCK001", "FKuaidiCompany=yuantong", "BarItemKey=tbButtonts"));

            // An unknown order number, or a button other than tbButtonts, leaves only the two
            // fields passed in.
            Assert.Equal(new[] { "row: FSourceOrderNO=NONE", "row: FKuaidiCompany=shunfeng" },
                Db.Run("GetDzmd", "FSourceOrderNO=NONE", "FKuaidiCompany=shunfeng", "BarItemKey=tbButtonts"));
            Assert.Equal(new[] { "row: FSourceOrderNO=XSCK001", "row: FKuaidiCompany=shunfeng" },
                Db.Run("GetDzmd", "FSourceOrderNO=XSCK001", "FKuaidiCompany=shunfeng", "BarItemKey=tbOther"));
            // No row selected: nothing is done.
            Assert.Empty(Db.Run("GetDzmd", "BarItemKey=tbButtonts"));
        }
    }
}
