/*
 * Computes the hourly rate for one payroll category and employee. Base-rate categories multiply
 * the category's PayRateMultiplier (0 when null) by the employee's hourly rate, and all others use
 * FixedHourlyPayRate (0 when null).
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.ARLive.PayrollEngine.Utility;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.ARLive.PayrollEngine
{

    public class HourlyWageLineCalculation
    {
        IPayrollCategoryProjection _hourlyPayrollCategory;
        IEmployeePayrollDetailProjection _employeePayrollDetails; 
        public HourlyWageLineCalculation(IPayrollCategoryProjection hourlyPayrollCategory, IEmployeePayrollDetailProjection employeePayrollDetails)
        {
            _hourlyPayrollCategory = hourlyPayrollCategory;
            _employeePayrollDetails = employeePayrollDetails;
        }
        #region API
        public Decimal CalculateRate()
        {
            if(_hourlyPayrollCategory.PayRate == HourlyWagesPayRate.BaseRate)
            {
                return _hourlyPayrollCategory.PayRateMultiplier.GetValueOrDefault() * GetEmployeeHourlyRate();
            }
            return _hourlyPayrollCategory.FixedHourlyPayRate.GetValueOrDefault();
        }
        #endregion

        private decimal GetEmployeeHourlyRate()
        {
            decimal rate;
            if (_employeePayrollDetails.PayBasis == EmployeePayBasis.Hourly)
            {
                rate = _employeePayrollDetails.HourlyRate;
            }
            else
            {
                // For salaried employees, the hourly rate is annual salary divided by pays per
                // year times weekly pay period hours: 78000 / (26 × 76) ≈ 39.47 when PaysPerYear
                // gives 26. A zero product throws DivideByZeroException.
                rate = _employeePayrollDetails.AnnualSalary / (PayrollUtility.PaysPerYear[_employeePayrollDetails.PayFrequency] * _employeePayrollDetails.WeeklyPayPeriodHours);
            }
            return rate;
        }
    }
}
