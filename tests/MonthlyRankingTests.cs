/*
 * Checks the monthly region and salesperson ranking reports against one fixed set of bills,
 * targets and master data that the constructor rebuilds before each test. Each test runs a report
 * through Db.Run with the January-to-February range and sometimes a filter pair. It then reads the
 * printed rows, totals and titles back through Db.Rows and Db.Output and compares them with
 * figures traced from that data. The tests share one database, so the constructor empties it
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The monthly region and salesperson reports over January and February 2024.</summary>
    public class MonthlyRankingTests
    {
        /// <summary>
        /// Passed as name=value pairs; the range spans both months of bills and targets.
        /// </summary>
        private static readonly string[] Range = { "FDate=2024-01-01", "FDate1=2024-02-29" };

        /// <summary>
        /// Region DQ1 (salesperson 30, 张三): January sells 10 of A (group 0501, cost 2 × 1.16 × 10
        /// each) for 1000 and takes back 1 of B (list price 30) for 100; February sells 5 of B for
        /// 500. Region DQ2 (salesperson 31, 李四) sells 2 of B for 300 in January. Targets: DQ1 and
        /// 张三 800 in January, 400 in February.
        /// </summary>
        public MonthlyRankingTests()
        {
            Db.Fresh();
            Db.Insert("T_BAS_ASSISTANTDATAENTRY_L", "FENTRYID,FDATAVALUE,FLOCALEID", "DQ1", "华东大区", 2052, "DQ2", "华北大区", 2052);
            Db.Insert("T_BD_MATERIALGROUP", "FID,FNUMBER", 1, "0501", 2, "0201");
            Db.Insert("T_BD_MATERIALGROUP_L", "FID,FLOCALEID", 1, 2052, 2, 2052);
            Db.Insert("T_BD_MATERIAL", "FMATERIALID,FNUMBER,FMATERIALGROUP,F_KD_DECIMAL", 1, "A", 1, 2m, 2, "B", 2, 0m);
            Db.Insert("T_BD_MATERIAL_L", "FMATERIALID,FLOCALEID", 1, 2052, 2, 2052);
            Db.Insert("T_SAL_PRICELIST", "FID,FFORBIDSTATUS", 1, "A");
            // The one price entry, for B, runs from 2023 to 2099 and so covers every bill date.
            // Its price of 30 a unit gives B's cost: 5 × 30 = 150 for DQ1 in February and 2 × 30 =
            // 60 for DQ2. The one B returned takes 30 off DQ1's January cost.
            Db.Insert("T_SAL_PRICELISTENTRY", "FENTRYID,FID,FMATERIALID,FEFFECTIVEDATE,FEXPRIYDATE,FDEFAULTPRICEO",
                1, 1, 2, new DateTime(2023, 1, 1), new DateTime(2099, 1, 1), 30m);
            Db.Insert("V_BD_SALESMAN", "FID,FNUMBER", 30, "E1", 31, "E2");
            Db.Insert("V_BD_SALESMAN_L", "FID,FNAME,FLOCALEID", 30, "张三", 2052, 31, "李四", 2052);
            Db.Insert("T_HR_EMPINFO", "FID,FSTAFFNUMBER", 50, "E1", 51, "E2");
            Db.Insert("T_HR_EMPINFO_L", "FID,FNAME,FLOCALEID", 50, "张三", 2052, 51, "李四", 2052);
            Db.Insert("T_SAL_OUTSTOCK", "FID,FDATE,F_kd_Assistant,FSALESMANID",
                1, new DateTime(2024, 1, 15), "DQ1", 30, 2, new DateTime(2024, 2, 10), "DQ1", 30, 3, new DateTime(2024, 1, 20), "DQ2", 31);
            Db.Insert("T_SAL_OUTSTOCKENTRY", "FENTRYID,FID,FMATERIALID,FREALQTY", 1, 1, 1, 10m, 2, 2, 2, 5m, 3, 3, 2, 2m);
            // A costs 2 × 1.16 × 10 = 23.20 a unit, so 10 sold cost 232; less the returned B's 30,
            // that is the 202 expected for DQ1 in January.
            Db.Insert("T_SAL_OUTSTOCKENTRY_F", "FENTRYID,FID,FALLAMOUNT_LC,FCOSTPRICE", 1, 1, 1000m, 10m, 2, 2, 500m, 0m, 3, 3, 300m, 0m);
            // DQ1 takes back 100 in January, so its final sales are 1000 − 100 = 900.
            Db.Insert("T_SAL_RETURNSTOCK", "FID,FDATE,F_KD_ASSISTANT,FSALESMANID", 1, new DateTime(2024, 1, 25), "DQ1", 30);
            Db.Insert("T_SAL_RETURNSTOCKENTRY", "FENTRYID,FID,FMATERIALID,FREALQTY", 1, 1, 2, 1m);
            Db.Insert("T_SAL_RETURNSTOCKENTRY_F", "FENTRYID,FID,FALLAMOUNT_LC,FCOSTPRICE", 1, 1, 100m, 0m);
            Db.Insert("PAEZ_t_Cust_Entry100054", "FID,FDATECREATE", 1, new DateTime(2024, 1, 5), 2, new DateTime(2024, 2, 5));
            // Only DQ1 gets targets, so DQ2's target column prints empty.
            Db.Insert("PAEZ_t_Cust_Entry100055", "FENTRYID,FID,F_PAEZ_DAQU,F_PAEZ_DANYUEZHIBIAO", 1, 1, "DQ1", 800m, 2, 2, "DQ1", 400m);
            Db.Insert("PAEZ_t_Cust_Entry100012", "FID,FDATECREATE", 1, new DateTime(2024, 1, 5), 2, new DateTime(2024, 2, 5));
            Db.Insert("PAEZ_t_Cust_Entry100013", "FENTRYID,FID,F_PAEZ_XIAOSHOURENYUAN,F_PAEZ_DANYUEZHIBIAO", 1, 1, 30, 800m, 2, 2, 30, 400m);
        }

        /// <summary>
        /// Sorts the printed rows by the key column, then by month, and joins nine columns with
        /// single spaces, so an empty target shows as two spaces. The region report's rate column
        /// is xiaoshouzhibiaowanchenlv and the salesperson report's is wanchenlv.
        /// </summary>
        private static List<string> Figures(string key) => Db.Rows().OrderBy(r => r[key]).ThenBy(r => r["yuefeng"])
            .Select(r => string.Join(" ", r[key], r["yuefeng"], r["xiaoshouzhibiao"], r["xiaoshouer"], r["xiaoshouchenben"], r["maoli"],
                r["tuihuojiner"], r["zuizhongxiaoshouer"], r[key == "daquneima" ? "xiaoshouzhibiaowanchenlv" : "wanchenlv"])).ToList();

        [Fact]
        public void RegionReportGivesEachRegionAndMonthWithTheOverallRate()
        {
            Db.Run("DaQuPaiMinBaoBiao", Range);

            // The rate is final sales over target × 100: 900 / 800 = 112.50 and 500 / 400 =
            // 125.00. The margin is final sales less cost: 900 − 202 = 698. DQ2 has no target, so
            // its rate is 0.
            Assert.Equal(new[]
            {
                "DQ1 2024-01 800.00 1000.00 202.00 698.00 100.00 900.00 112.50",
                "DQ1 2024-02 400.00 500.00 150.00 350.00 0 500.00 125.00",
                "DQ2 2024-01  300.00 60.00 240.00 0 300.00 0"
            }, Figures("daquneima"));
            // 698 + 350 + 240 = 1288.
            Assert.Contains("total: MaoLi=1288.00", Db.Output);
            // The title takes all final sales over all targets: (900 + 500 + 300) / (800 + 400) =
            // 141.67%. DQ2's sales count in it although DQ2 has no target.
            Assert.Contains("title: F_PAEZ_Text=141.67%", Db.Output);
        }

        [Fact]
        public void SalespersonReportGivesEachSalespersonAndMonthWithTheOverallRate()
        {
            Db.Run("XiaoShouYuanPaiMinBaoBiao", Range);

            Assert.Equal(new[]
            {
                "张三 2024-01 800.00 1000.00 202.00 698.00 100.00 900.00 112.50",
                "张三 2024-02 400.00 500.00 150.00 350.00 0 500.00 125.00",
                "李四 2024-01  300.00 60.00 240.00 0 300.00 0"
            }, Figures("xiaoshouyuanname"));
            Assert.Contains("title: F_PAEZ_XiaoShouRuan=所有", Db.Output);
            Assert.Contains("title: F_PAEZ_Text=141.67%", Db.Output);
        }

        [Fact]
        public void FiltersNarrowTheRowsAndAZeroTargetRatesAHundred()
        {
            Db.Run("DaQuPaiMinBaoBiao", Range.Append("F_PAEZ_DaQu=DQ2").ToArray());
            Assert.Equal(new[] { "DQ2" }, Db.Rows().Select(r => r["daquneima"]));
            Db.Run("DaQuPaiMinBaoBiao", Range.Append("F_PAEZ_DaQu=DQ1").ToArray());
            // With only DQ1, DQ2's 300 drops out: 1400 / 1200 = 116.67%.
            Assert.Contains("title: F_PAEZ_Text=116.67%", Db.Output);

            // Salesperson 30 keeps both of his months, names himself in the title and gives the
            // same 116.67% as DQ1.
            Db.Run("XiaoShouYuanPaiMinBaoBiao", Range.Append("F_PAEZ_XiaoShouYuan_Id=30").ToArray());
            Assert.Equal(new[] { "张三", "张三" }, Db.Rows().Select(r => r["xiaoshouyuanname"]));
            Assert.Contains("title: F_PAEZ_XiaoShouRuan=张三", Db.Output);
            Assert.Contains("title: F_PAEZ_Text=116.67%", Db.Output);

            // With every target zero, the title shows 100% while each row's rate shows 0.
            Db.Scalar("update PAEZ_t_Cust_Entry100055 set F_PAEZ_DANYUEZHIBIAO = 0");
            Db.Scalar("update PAEZ_t_Cust_Entry100013 set F_PAEZ_DANYUEZHIBIAO = 0");
            Db.Run("DaQuPaiMinBaoBiao", Range);
            Assert.Contains("title: F_PAEZ_Text=100%", Db.Output);
            Assert.All(Db.Rows(), r => Assert.Equal("0", r["xiaoshouzhibiaowanchenlv"]));
            Db.Run("XiaoShouYuanPaiMinBaoBiao", Range);
            Assert.Contains("title: F_PAEZ_Text=100%", Db.Output);
        }
    }
}
