/*
 * Prices hourly wage lines on an employee payment template and keeps the employee's default hourly
 * wage line balanced against edits to other lines. CalculateAmount sets a line's amount to hours
 * times a rate from the line's payroll category, which is either a multiple of the employee's base
 * hourly rate or a fixed rate. CalculateBaseAmount and CalculateBaseHours apply only to
 * hourly-paid employees. They move the change made on an edited line onto the base line, treating
 * each line's amended value as the last settled figure, and change the template in place. All
 * three public methods store the template and employee details in instance fields before
 * validating and reading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.ARLive.PayrollEngine
{

    public class HourlyWage
    {
        private readonly IPayrollSettingsProjection _payrollSettings;
        private readonly IDictionary<int, IEmployeePayrollDetailProjection> _employeePayrollDetailsList;
        private readonly IDictionary<int, IPayrollCategoryProjection> _payrollCategories;

        /// <summary>
        /// Per-call state; every public method overwrites these fields before its helpers read
        /// them.
        /// </summary>
        private IEmployeePaymentTemplate _employeePaymentTemplate;
        private IEmployeePayrollDetailProjection _employeePayrollDetails;
        private IPayrollCategoryProjection _hourlyPayrollCategory;
        #region Validation and Constructor
        public HourlyWage(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories)
        {
            ValidateArgumentsForHourlyWage(payrollSettings, employeePayrollDetailsList, payrollCategories);

            _payrollSettings = payrollSettings;
            _employeePayrollDetailsList = employeePayrollDetailsList;
            _payrollCategories = payrollCategories;
        }

        private static void ValidateArgumentsForHourlyWage(IPayrollSettingsProjection payrollSettings, IDictionary<int, IEmployeePayrollDetailProjection> employeePayrollDetailsList, IDictionary<int, IPayrollCategoryProjection> payrollCategories)
        {
            if (payrollSettings == null || employeePayrollDetailsList == null || payrollCategories == null)
            {
                throw new ArgumentNullException();
            }
        }

        #endregion

        #region API

        public IEmployeePaymentTemplate CalculateBaseAmount(IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyWagesLine editedLine)
        {

            // The template is stored before validation because ValidateArgumentsForCalculate
            // checks the field. This also happens before EmployeeId is read, so a null template
            // raises the validation message.
            _employeePaymentTemplate = employeePaymentTemplate;
            ValidateArgumentsForCalculate();
            _employeePayrollDetails = _employeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(employeePaymentTemplate.EmployeeId);
            ValidateEmployeePayrollDetails();

            //if payline is AbsBase pay line the calculations are bi directional.
            if (_employeePayrollDetails.PayBasis == EmployeePayBasis.Hourly)
            {
                // The difference is how far the edited line's amount has moved since its
                // AmendedAmount was last set.
                var difference = editedLine.Amount.Value - editedLine.AmendedAmount;
                // The base line is the first hourly wage line on the template whose category is
                // the default hourly wages category in settings.
                var baseLine = _employeePaymentTemplate.Lines.OfType<IEmployeePaymentTemplateHourlyWagesLine>().FirstOrDefault(l => l.HourlyWagesPayrollCategoryId == _payrollSettings.DefaultHourlyWagesPayrollCategoryId);

                ValidateBaseWageLine(baseLine);
                decimal baseAmount = default(decimal);
                // With no change, the base line is re-priced from its hours through
                // CalculateAmount, which also rewrites its Amount. Otherwise the change is taken
                // off the base line's amended amount: an edit from 100 to 120 gives a difference
                // of 20, and a base AmendedAmount of 500 becomes 480.
                if (difference == 0)
                {
                    baseAmount = CalculateAmount(employeePaymentTemplate, baseLine);
                }
                else
                {
                    baseAmount = (baseLine.AmendedAmount - difference);
                }

                //update base line amounts and amended amounts
                baseLine.Amount.Value = Math.Max(baseAmount, 0);
                baseLine.AmendedAmount = baseAmount;

                // Marks the edited line as settled, so the next call sees a difference of 0 for
                // it.
                editedLine.AmendedAmount = editedLine.Amount.Value;
            }
            // For employees whose pay basis is not hourly, the template is returned unchanged.
            return _employeePaymentTemplate;

        }

        /// <summary>
        /// Same balancing as CalculateBaseAmount but on hours, and it never re-prices. Edited hours
        /// going from 6 to 10 take 4 hours off a base AmendedHours of 76, leaving 72 in both Hours
        /// and AmendedHours.
        /// </summary>
        public IEmployeePaymentTemplate CalculateBaseHours(IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyWagesLine editedLine)
        {
            _employeePaymentTemplate = employeePaymentTemplate;
            ValidateArgumentsForCalculate();
            _employeePayrollDetails = _employeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(employeePaymentTemplate.EmployeeId);
            ValidateEmployeePayrollDetails();

            //if payline is AbsBase pay line the calculations are bi directional.
            if (_employeePayrollDetails.PayBasis == EmployeePayBasis.Hourly)
            {

                var difference = editedLine.Hours - editedLine.AmendedHours;
                var baseLine = employeePaymentTemplate.Lines.OfType<IEmployeePaymentTemplateHourlyWagesLine>().FirstOrDefault(l => l.HourlyWagesPayrollCategoryId == _payrollSettings.DefaultHourlyWagesPayrollCategoryId);

                ValidateBaseWageLine(baseLine);
                var newTotalHours = baseLine.AmendedHours - difference;
                // Hours cannot go below 0, while AmendedHours keeps any negative balance for the
                // next edit.
                baseLine.Hours = Math.Max(newTotalHours, 0);
                baseLine.AmendedHours = newTotalHours;
                editedLine.AmendedHours = editedLine.Hours;
            }
            return _employeePaymentTemplate;
        }

        /// <summary>
        /// Writes the priced amount into the edited line as well as returning it, so callers may
        /// rely on either.
        /// </summary>
        public decimal CalculateAmount(IEmployeePaymentTemplate employeePaymentTemplate, IEmployeePaymentTemplateHourlyWagesLine editedLine)
        {
            _employeePaymentTemplate = employeePaymentTemplate;
            ValidateArgumentsForCalculate();
            _employeePayrollDetails = _employeePayrollDetailsList.GetEmployeePayrollDetailsByEmployeeId(employeePaymentTemplate.EmployeeId);
            ValidateEmployeePayrollDetails();
            ValidateLine(editedLine);
            _hourlyPayrollCategory = _payrollCategories.GetPayrollCategoryById(editedLine.HourlyWagesPayrollCategoryId);
            ValidatePayrollCategory();

            decimal rate;

            // For example, an hourly employee on 30.00 with a multiplier of 1.5 gets a rate of
            // 45.00, so 8 hours price at 360.00. A null multiplier or fixed rate counts as 0 and
            // prices the line at 0.
            if (_hourlyPayrollCategory.PayRate == HourlyWagesPayRate.BaseRate)
            {
                //set rate using rate multiplier
                decimal baseRate;

                //if employee paytype is hourly, hourly rate is employee base rate, else employee base rate is annual salary calculated over number of pays in the year 
                if (_employeePayrollDetails.PayBasis == EmployeePayBasis.Hourly)
                {
                    baseRate = _employeePayrollDetails.HourlyRate;
                }
                else
                {
                    // A salaried employee's rate is the pay-period salary spread over the period
                    // hours: if PaysPerYear gives 26 for the frequency, 78000 / 26 = 3000 and 3000
                    // / 76 hours ≈ 39.47. Zero WeeklyPayPeriodHours throws DivideByZeroException.
                    baseRate = (_employeePayrollDetails.AnnualSalary / PayrollUtility.PaysPerYear[_employeePayrollDetails.PayFrequency]) / _employeePayrollDetails.WeeklyPayPeriodHours;
                }
                rate = _hourlyPayrollCategory.PayRateMultiplier.GetValueOrDefault() * baseRate;
            }
            else
            {
                //set rate to fixed hourly rate.
                rate = _hourlyPayrollCategory.FixedHourlyPayRate.GetValueOrDefault();
            }

            // Only the product is rounded to 2 places; the rate itself keeps full precision.
            editedLine.Amount.Value = RoundingUtility.Round((editedLine.Hours) * rate, 2);

            return editedLine.Amount.Value;

        }
        #endregion

        private void ValidatePayrollCategory()
        {
            if (_hourlyPayrollCategory == null)
            {
                throw new Exception("The (hourly) wage payroll category could not be found for the edited line");
            }
        }

        private static void ValidateBaseWageLine(IEmployeePaymentTemplateHourlyWagesLine line)
        {
            if (line == null)
            {
                throw new Exception("The employee payment template does not have a hourly wage line with the default salary wages payroll category id");
            }
        }
        private static void ValidateLine(IEmployeePaymentTemplateHourlyWagesLine line)
        {
            if (line == null)
            {
                throw new Exception("The employee payment template does not have a hourly wage line with the default salary wages payroll category id");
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
