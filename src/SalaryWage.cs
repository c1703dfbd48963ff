/*
 * For a salaried employee, moves the change made to one edited pay line into the template's
 * default salary wage line, which absorbs the difference. CalculateBaseAmount stores the template,
 * finds the employee's details by the template's EmployeeId, and for the Salaried pay basis
 * rewrites both lines in place before returning the same template. Any other pay basis gets it
 * back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.ARLive.PayrollEngine.Utility;

namespace VALNEVIK.ARLive.PayrollEngine
{
    public class SalaryWage
    {
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        /// <summary>
        /// Set at the start of each CalculateBaseAmount call. The validation below reads this field
        /// rather than the argument, so the assignment must come first.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;

        public SalaryWage(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList)
        {
            ValidateArgumentsForSalaryWage(payrollSettings, employeePayrollDetailsList);

            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
        }

        private static void ValidateArgumentsForSalaryWage(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList)
        {
            if (payrollSettings == null || employeePayrollDetailsList == null)
            {
                throw new ArgumentNullException();
            }
        }

        public IEmployeePaymentTemplate CalculateBaseAmount(IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyWagesLine editedLine)
        {
            _employeePaymentTemplate = employeePaymentTemplate;

            ValidateArgumentsForCalculate();

            _employeePayrollDetails = PayrollUtility.GetEmployeePayrollDetailsByEmployeeId(_employeePayrollDetailsList, employeePaymentTemplate.EmployeeId);

            ValidateEmployeePayrollDetails();

            if (_employeePayrollDetails.PayBasis == EmployeePayBasis.Salaried)
            {
                // The difference between the edited line's new value and its last recorded amended
                // amount. For example, Amount 150 and AmendedAmount 100 give 50.
                var otherLinesAmount = editedLine.Amount.Value - editedLine.AmendedAmount;

                var firstLine = employeePaymentTemplate.Lines.OfType<IEmployeePaymentTemplateLine>().FirstOrDefault(l => l.PayrollCategoryId == _payrollSettings.DefaultSalaryWagesPayrollCategoryId);

                ValidateLine(firstLine);

                //We need to take the current amended amount, and take off all of the other line amounts, the leftover is the amount for the firstLine
                var amount = firstLine.AmendedAmount - otherLinesAmount;

                // Continuing the example, a salary AmendedAmount of 1000 gives 950. A negative
                // result such as -20 sets Amount to 0, while AmendedAmount below keeps -20, so the
                // next edit starts from that shortfall.
                firstLine.Amount.Value = Math.Max(amount, 0.0m);

                firstLine.AmendedAmount = amount;

                // Makes the edited value the new baseline, so the next edit's difference is
                // measured from it.
                editedLine.AmendedAmount = editedLine.Amount.Value;
            }

            return _employeePaymentTemplate;
        }

        private static void ValidateLine(IEmployeePaymentTemplateLine line)
        {
            if (line == null)
            {
                throw new Exception("The employee payment template does not have a salary wage line with the default salary wages payroll category id");
            }
        }

        private void ValidateEmployeePayrollDetails()
        {
            if (_employeePayrollDetails == null)
            {
                throw new Exception("The employee payroll details id may not be set or the list doesn't contain it");
            }
        }

        private void ValidateArgumentsForCalculate()
        {
            if (_employeePaymentTemplate == null)
            {
                throw new Exception("The employee payment template cannot be null");
            }
        }
    }
}
