/*
 * Checks the department, salesperson and province ranking reports against one January data set
 * that the constructor rebuilds before each test: sales orders, a return, staff, departments,
 * users and targets. Each test runs a report through Db.Run with the January range and optional
 * filter pairs such as UserId or a picked region. It then compares the printed rows and titles
 * with figures traced from that data. Several tests change the data mid-test and run again to show
 * how one extra row moves the figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The department, salesperson and province reports over approved sales orders of January 2024.</summary>
    public class RangeRankingTests
    {
        private static readonly string[] Range = { "FDate=2024-01-01", "FDate1=2024-01-31" };

        /// <summary>
        /// 张三 (salesperson 30, post 销售员, department 北区, region DQ1, province P1 江苏) sells 10
        /// for 1000 at price 60 and takes back 1 for 100 on a negative line (cost 60 from
        /// F_KD_AMOUNT2), with a returned-goods bill of 50. 李四 (31, post 大区经理, department
        /// 上海大区 under 东区, region DQ2, province P2 上海) sells 5 for 500 at 40 from F_KD_AMOUNT2.
        /// Targets: 800 for 北区, 张三 and 江苏; 1000 for 东区, 李四 and 上海.
        /// </summary>
        public RangeRankingTests()
        {
            DateTime january = new DateTime(2024, 1, 1), sold = new DateTime(2024, 1, 15);
            Db.Fresh();
            Db.Insert("T_BAS_ASSISTANTDATAENTRY_L", "FENTRYID,FDATAVALUE,FLOCALEID",
                "DQ1", "华东大区", 2052, "DQ2", "华北大区", 2052, "P1", "江苏", 2052, "P2", "上海", 2052);
            // Departments 1 and 2 have parent 0, and 3 sits under 2. So the department report
            // shows salesperson 31's sales under department 2, while the province report's
            // department mode shows department 3 itself.
            Db.Insert("T_BD_DEPARTMENT", "FDEPTID,FPARENTID", 1, 0, 2, 0, 3, 2);
            Db.Insert("T_BD_DEPARTMENT_L", "FDEPTID,FNAME,FLOCALEID", 1, "北区", 2052, 2, "东区", 2052, 3, "上海大区", 2052);
            Db.Insert("V_BD_SALESMAN", "FID,FSTAFFID,FNUMBER", 30, 40, "E1", 31, 41, "E2");
            Db.Insert("V_BD_SALESMAN_L", "FID,FNAME,FLOCALEID", 30, "张三", 2052, 31, "李四", 2052);
            // Staff 40 (salesperson 30) holds post 60, and staff 41 (salesperson 31) holds the
            // manager post 61. Users 7 and 8 reach the same employees through FPERSONID, so UserId
            // 7 is salesperson 30 and UserId 8 is salesperson 31.
            Db.Insert("T_BD_STAFF", "FSTAFFID,FEmpInfoId,FPOSTID", 40, 50, 60, 41, 51, 61);
            Db.Insert("T_BD_STAFFTEMP", "FSTAFFID,FDEPTID", 40, 1, 41, 3);
            Db.Insert("T_BD_STAFFPOSTINFO", "FSTAFFID,FISFIRSTPOST", 40, 1, 41, 1);
            Db.Insert("T_ORG_POST_L", "FPOSTID,FNAME,FLOCALEID", 60, "销售员", 2052, 61, "大区经理", 2052);
            Db.Insert("T_HR_EMPINFO", "FID,FSTAFFNUMBER,FPERSONID", 50, "E1", 500, 51, "E2", 501);
            Db.Insert("T_HR_EMPINFO_L", "FID,FNAME,FLOCALEID", 50, "张三", 2052, 51, "李四", 2052);
            Db.Insert("T_SEC_USER", "FUSERID,FLINKOBJECT", 7, 500, 8, 501);
            // Orders 1 and 2 are approved (C) and order 3 is not (A); order 3's 999 appears in
            // none of the expected figures.
            Db.Insert("T_SAL_ORDER", "FID,FDATE,FDOCUMENTSTATUS,FCLOSESTATUS,FSALERID,FSALEDEPTID,F_kd_Assistant,F_kd_Assistant1",
                1, sold, "C", "A", 30, 1, "DQ1", "P1", 2, sold, "C", "A", 31, 3, "DQ2", "P2", 3, sold, "A", "A", 30, 1, "DQ1", "P1");
            // Cost is quantity × price per line. For salesperson 30 that is 10 × 60 = 600 less 1 ×
            // 60 on the negative line, 540. For salesperson 31 it is 5 × 40 = 200.
            Db.Insert("T_SAL_ORDERENTRY", "FENTRYID,FID,FQTY,F_KD_PRICE,F_KD_AMOUNT2,FMRPTERMINATESTATUS",
                11, 1, 10m, 60m, 0m, "A", 12, 1, -1m, 0m, 60m, "A", 21, 2, 5m, 0m, 40m, "A", 31, 3, 9m, 9m, 9m, "A");
            // Sales: 1000 − 100 = 900 for salesperson 30 and 500 for salesperson 31.
            Db.Insert("T_SAL_ORDERENTRY_F", "FENTRYID,FALLAMOUNT_LC", 11, 1000m, 12, -100m, 21, 500m, 31, 999m);
            // This approved return of 50 lowers the department report's title rate but none of the
            // row sales.
            Db.Insert("T_SAL_RETURNSTOCK", "FID,FDATE,FDOCUMENTSTATUS,FSALESMANID,F_KD_ASSISTANT", 1, sold, "C", 30, "DQ1");
            Db.Insert("T_SAL_RETURNSTOCKENTRY", "FENTRYID,FID", 1, 1);
            Db.Insert("T_SAL_RETURNSTOCKENTRY_F", "FENTRYID,FALLAMOUNT_LC", 1, 50m);
            Db.Insert("PAEZ_t_Cust_Entry100054", "FID,F_DATEMM", 1, january);
            // FBM ties each region target to a department: 800 for DQ1 in department 1 and 1000
            // for DQ2 in department 2.
            Db.Insert("PAEZ_t_Cust_Entry100055", "FENTRYID,FID,F_PAEZ_DAQU,FBM,F_PAEZ_DANYUEZHIBIAO", 1, 1, "DQ1", 1, 800m, 2, 1, "DQ2", 2, 1000m);
            Db.Insert("PAEZ_t_Cust_Entry100012", "FID,F_DATEMM", 1, january);
            Db.Insert("PAEZ_t_Cust_Entry100013", "FENTRYID,FID,F_PAEZ_XIAOSHOURENYUAN,F_PAEZ_DANYUEZHIBIAO", 1, 1, 30, 800m, 2, 1, 31, 1000m);
            Db.Insert("kd_t_Cust_Entry100092", "FID,F_DATEMM", 1, january);
            // The province targets are kept apart from the region and salesperson targets and stay
            // untouched by the zero-target test.
            Db.Insert("kd_t_Cust_Entry100093", "FENTRYID,FID,F_PAEZ_SF,F_PAEZ_XIAOSHOURENYUAN,F_PAEZ_DANYUEZHIBIAO", 1, 1, "P1", 30, 800m, 2, 1, "P2", 31, 1000m);
        }

        /// <summary>
        /// Joins the chosen columns of each printed row with spaces and sorts the strings, so the
        /// report's own row order does not matter.
        /// </summary>
        private static List<string> Figures(params string[] columns) =>
            Db.Rows().Select(r => string.Join(" ", columns.Select(c => r[c]))).Order().ToList();

        [Fact]
        public void DepartmentReportReachesDepartmentsThroughTheirParents()
        {
            Db.Run("NewDaQuPaiMinBaoBiao", Range);

            // Rates are rounded whole: 900 / 800 = 112.5 → 113 and 500 / 1000 = 50. Margins are
            // sales less cost: 900 − 540 = 360 and 500 − 200 = 300.
            Assert.Equal(new[] { "东区 1000 500 0 200 300 50", "北区 800 900 10.00 540 360 113" },
                Figures("quyu", "xiaoshouzhibiao", "xiaoshouer", "thbl", "xiaoshouchenben", "maoli", "wanchenlv"));
            // The title takes the return of 50 off the sales: (1400 − 50) / 1800 = 75.
            Assert.Contains("title: F_PAEZ_Text=75", Db.Output);

            // An order of region DQ1 under a sub-region counts its target once in the title.
            Db.Insert("T_SAL_ORDER", "FID,FDATE,FDOCUMENTSTATUS,FSALERID,F_kd_Assistant,F_kd_Assistant11", 4, new DateTime(2024, 1, 20), "C", 30, "DQ1", "P1");
            Db.Insert("T_SAL_ORDERENTRY", "FENTRYID,FID,FQTY", 41, 4, 1m);
            Db.Insert("T_SAL_ORDERENTRY_F", "FENTRYID,FALLAMOUNT_LC", 41, 450m);
            // Order 4's 450 lifts the title to (1350 + 450) / 1800 = 100, with DQ1's 800 counted
            // only once.
            Db.Run("NewDaQuPaiMinBaoBiao", Range);
            Assert.Contains("title: F_PAEZ_Text=100", Db.Output);
        }

        [Fact]
        public void SalespersonReportForAManagerShowsEveryone()
        {
            // UserId 8 is the salesperson in the manager post, so both salespeople appear.
            Db.Run("NewXiaoShouYuanPaiMinBaoBiao", Range.Append("UserId=8").ToArray());

            Assert.Equal(new[] { "张三 800 900 10.00 540 360 113", "李四 1000 500 0 200 300 50" },
                Figures("xiaoshouyuanname", "xiaoshouzhibiao", "xiaoshouer", "thbl", "xiaoshouchenben", "maoli", "wanchenlv"));
            Assert.Contains("title: F_PAEZ_XiaoShouRuan=所有", Db.Output);
            Assert.Contains("title: F_PAEZ_Text=106", Db.Output);
        }

        [Fact]
        public void ProvinceReportGivesSalesCostAndMarginPerProvince()
        {
            // The first box on and the second off gives the province-only layout: four columns and
            // no rate in the title.
            Db.Run("Shengfenpaiminbiao", Range.Concat(new[] { "F_kd_CheckBox=True", "F_kd_CheckBox1=False" }).ToArray());

            Assert.Contains("headers: 省份 | 销售额 | 销售成本 | 毛利", Db.Output);
            Assert.Equal(new[] { "上海 500 200 300", "江苏 900 540 360" }, Figures("shengfen", "xiaoshouer", "xiaoshouchenben", "maoli"));
            // 300 + 360 = 660.
            Assert.Contains("total: MaoLi=660", Db.Output);
            Assert.DoesNotContain(Db.Output, line => line.StartsWith("title: F_PAEZ_Text"));
        }

        [Fact]
        public void ProvinceReportModesAndFilters()
        {
            // Province and manager, narrowed to one picked province.
            Db.Run("Shengfenpaiminbiao", Range.Concat(new[] { "F_kd_CheckBox=True", "F_kd_CheckBox1=True", "F_PAEZ_SF=P2" }).ToArray());
            // Both boxes on add the manager column. Picking P2 leaves one row with a 1000 target:
            // 500 / 1000 = 50.
            Assert.Equal(new[] { "李四 上海 1000 500 200 300 50" }, Figures("sqjl", "shengfen", "xiaoshouzhibiao", "xiaoshouer", "xiaoshouchenben", "maoli", "wanchenlv"));

            // Department, with the overall rate in the title, then narrowed to one manager.
            string[] department = Range.Concat(new[] { "F_kd_CheckBox=False", "F_kd_CheckBox1=True" }).ToArray();
            Db.Run("Shengfenpaiminbiao", department);
            // Department mode lists department 3 directly rather than its parent.
            Assert.Equal(new[] { "上海大区 1000 500 0 50", "北区 800 900 10.00 113" }, Figures("sqjl", "xiaoshouzhibiao", "xiaoshouer", "thbl", "wanchenlv"));
            // Here the title is 1400 / 1800 = 77.8 → 78, without taking off the return of 50.
            Assert.Contains("title: F_PAEZ_Text=78", Db.Output);
            // Manager 30 keeps only his own department.
            Db.Run("Shengfenpaiminbiao", department.Append("F_kd_sqjl_Id=30").ToArray());
            Assert.Equal(new[] { "北区" }, Figures("sqjl"));

            // A second salesperson of 北区 with a target of 200 adds to the target, not to the sales.
            Db.Insert("V_BD_SALESMAN", "FID,FSTAFFID", 32, 42);
            Db.Insert("T_BD_STAFF", "FSTAFFID", 42);
            Db.Insert("T_BD_STAFFTEMP", "FSTAFFID,FDEPTID", 42, 1);
            // Salesperson 32 sits in department 1 with no orders. Department 1's target rises to
            // 1000, its rate to 900 / 1000 = 90 and the title to 1400 / 2000 = 70.
            Db.Insert("kd_t_Cust_Entry100093", "FENTRYID,FID,F_PAEZ_SF,F_PAEZ_XIAOSHOURENYUAN,F_PAEZ_DANYUEZHIBIAO", 3, 1, "P1", 32, 200m);
            Db.Run("Shengfenpaiminbiao", department);
            Assert.Equal(new[] { "上海大区 1000 500 0 50", "北区 1000 900 10.00 90" }, Figures("sqjl", "xiaoshouzhibiao", "xiaoshouer", "thbl", "wanchenlv"));
            Assert.Contains("title: F_PAEZ_Text=70", Db.Output);

            // Neither box: no columns and no rows.
            Db.Run("Shengfenpaiminbiao", Range.Concat(new[] { "F_kd_CheckBox=False", "F_kd_CheckBox1=False" }).ToArray());
            // The header line is still printed, with nothing after it.
            Assert.Contains("headers: ", Db.Output);
            Assert.Empty(Db.Rows());
        }

        [Fact]
        public void ZeroTargetsGiveAZeroRate()
        {
            // Only the region and salesperson targets go to zero. These reports then show 0 in the
            // title, unlike the monthly reports' 100%.
            Db.Scalar("update PAEZ_t_Cust_Entry100055 set F_PAEZ_DANYUEZHIBIAO = 0");
            Db.Scalar("update PAEZ_t_Cust_Entry100013 set F_PAEZ_DANYUEZHIBIAO = 0");
            // Runs the department report, then the salesperson report as user 7 and as user 8;
            // each run must still print rows.
            foreach (string[] run in new[] { new[] { "NewDaQuPaiMinBaoBiao" }, new[] { "NewXiaoShouYuanPaiMinBaoBiao", "UserId=7" }, new[] { "NewXiaoShouYuanPaiMinBaoBiao", "UserId=8" } })
            {
                Db.Run(run[0], Range.Concat(run.Skip(1)).ToArray());
                Assert.NotEmpty(Db.Rows());
                Assert.All(Db.Rows(), r => Assert.Equal("0", r["wanchenlv"]));
                Assert.Contains("title: F_PAEZ_Text=0", Db.Output);
            }
        }

        [Fact]
        public void SalespersonManagerRuleAndFilters()
        {
            // A salesperson who is no manager does not see salespeople in manager posts.
            Db.Run("NewXiaoShouYuanPaiMinBaoBiao", Range.Append("UserId=7").ToArray());
            // User 7 holds the non-manager post, so the salesperson in the manager post is left
            // out.
            Assert.Equal(new[] { "张三" }, Figures("xiaoshouyuanname"));

            Db.Run("NewXiaoShouYuanPaiMinBaoBiao", Range.Concat(new[] { "UserId=8", "F_PAEZ_XiaoShouYuan_Id=31" }).ToArray());
            Assert.Equal(new[] { "李四" }, Figures("xiaoshouyuanname"));
            Assert.Contains("title: F_PAEZ_XiaoShouRuan=李四", Db.Output);

            // Picked regions narrow the departments and the title's rate.
            Db.Run("NewDaQuPaiMinBaoBiao", Range.Append("F_PAEZ_DaQu=DQ1").ToArray());
            Assert.Equal(new[] { "北区" }, Figures("quyu"));
            Assert.Contains("title: F_PAEZ_Text=106", Db.Output);
        }
    }
}
