/*
 * Checks two PayrollUtility helpers: the migration that picks out percentage contribution
 * categories for a super guarantee basis, and the choice of default final-pay categories by
 * termination reason. Each test builds its own small category list.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using Xunit;

namespace VALNEVIK.ARLive.PayrollEngine.Tests
{
    public class PayrollUtilityTests
    {
        /// <summary>
        /// Every category it makes has CalculationBasis 1 and basis category 99, the id the
        /// migration test passes in, so the cases differ only in percentage and type.
        /// </summary>
        private static PayrollCategoryProjection Contribution(int id, decimal percentage, PayrollCategoryType type = PayrollCategoryType.Contribution)
        {
            return new PayrollCategoryProjection
            {
                Id = id, Type = type, ContributionBasis = 3, CalculationBasis = 1, CalculationBasisPayrollCategoryId = 99, CalculationBasisPercentage = percentage
            };
        }

        [Fact]
        public void SuperGuaranteeCalculationBasisMigration_MovesCopiesOfPercentageContributionsInRange()
        {
            // Only this one qualifies: 9.5 lies between 9 and 10 and its type is Contribution,
            // while id 2 sits at 15 and id 3 is a SuperannuationExpense.
            var inRange = Contribution(1, 9.5m);
            var categories = new IPayrollCategoryProjection[] { inRange, Contribution(2, 15m), Contribution(3, 9.5m, PayrollCategoryType.SuperannuationExpense) };

            var migrated = Assert.Single(PayrollUtility.SuperGuaranteeCalculationBasisMigration(categories, 99, 9m, 10m));

            Assert.Equal(1, migrated.Id);
            Assert.Equal(3, migrated.CalculationBasis);
            // The result has basis 3 while inRange keeps 1, so the migration returns a changed
            // copy and leaves its input alone.
            Assert.Equal(1, inRange.CalculationBasis);
        }

        private static List<IPayrollCategoryProjection> FinalPayCategories()
        {
            return new List<IPayrollCategoryProjection>
            {
                new PayrollCategoryProjection { Id = 1, Description = "FP: Unused AL - ULT", IsSystem = true },
                new PayrollCategoryProjection { Id = 2, Description = "FP: Unused AL - ULT" },
                new PayrollCategoryProjection { Id = 3, Description = "FP: Unused LSL - ULT", IsSystem = true }
            };
        }

        [Fact]
        public void GetDefaultFinalPayPayrollCategories_GivesTheSystemUnusedLeaveOnVoluntaryTermination()
        {
            var result = PayrollUtility.GetDefaultFinalPayPayrollCategories(FinalPayCategories(), TerminationReason.Voluntary);

            // Only id 1 comes back: id 2 is not a system category and id 3 has the other leave
            // description.
            Assert.Equal(new[] { 1 }, result.Select(c => c.Id));
        }

        [Fact]
        public void GetDefaultFinalPayPayrollCategories_RefusesAnyOtherTermination()
        {
            Assert.Throws<HuxleyApplicationException>(() => PayrollUtility.GetDefaultFinalPayPayrollCategories(FinalPayCategories(), TerminationReason.Involuntary));
        }
    }
}
