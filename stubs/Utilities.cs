// Stand-in for the maker's utilities (VALNEVIK.Huxley.Utilities and .Core), which can't be had:
// the operation tree and its visitor, ages, and the superannuation guarantee rates and cap.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities.Core
{
    public class Tree<T>
    {
        private readonly List<Tree<T>> _children = new List<Tree<T>>();
        private T _value;

        public Tree()
        {
        }

        public Tree(T value)
        {
            _value = value;
        }

        public Tree<T> AddChild(T value)
        {
            var child = new Tree<T>(value);
            _children.Add(child);
            return child;
        }

        /// <summary>
        /// Visits every node depth first, putting the visitor's result back into the node, then
        /// tells the visitor the visit is over.
        /// </summary>
        public void Map(MapVisitor<T, T> visitor)
        {
            Visit(visitor);
            visitor.AfterFinishingVisit(this);
        }

        private void Visit(MapVisitor<T, T> visitor)
        {
            _value = visitor.Map(_value);
            _children.ForEach(c => c.Visit(visitor));
        }
    }

    public abstract class MapVisitor<TIn, TOut>
    {
        public abstract TOut Map(TIn input);

        public abstract void AfterFinishingVisit(Tree<TIn> root);
    }
}

namespace VALNEVIK.Huxley.Utilities
{
    public static class DateUtility
    {
        /// <summary>
        /// Age in whole years on the given date.
        /// </summary>
        public static int GetAge(DateTime dateOfBirth, DateTime on)
        {
            var age = on.Year - dateOfBirth.Year;
            return dateOfBirth.AddYears(age) > on ? age - 1 : age;
        }
    }

    public static class PayrollUtility
    {
        private const decimal QuarterlyMaximumContributionBase = 62500m;
        private static readonly DateTime AnnualSuperCapStartDate = new DateTime(2026, 7, 1);

        /// <summary>
        /// The superannuation guarantee percentage of the financial year holding the date: 9.5 to
        /// 30 June 2021, then half a percent more each year up to 12 from 1 July 2025.
        /// </summary>
        public static decimal GetAtoDefaultSuperannuationRateFromDate(DateTime date)
        {
            var financialYearEnd = date.Month >= 7 ? date.Year + 1 : date.Year;
            return financialYearEnd <= 2021 ? 9.5m : Math.Min(10m + (financialYearEnd - 2022) * 0.5m, 12m);
        }

        /// <summary>
        /// From 1 July 2026 the maximum contribution base is yearly.
        /// </summary>
        public static bool IsAnnualSuperCapEffective(DateTime date)
        {
            return date >= AnnualSuperCapStartDate;
        }

        public static decimal GetAtoAnnualSuperCapFromDate(DateTime date)
        {
            return 4 * QuarterlyMaximumContributionBase;
        }
    }
}
