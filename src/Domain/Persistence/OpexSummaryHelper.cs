/*
 * Sums chosen cost rows from a set of opex summary spreadsheets into per-year arrays, so opex
 * reports can be checked. Each public getter passes a delegate that picks one row of a summary;
 * GetCosts reads that row from every summary's sheet and adds the values. Index 0 of each result
 * holds the totals column and indices 1 to the duration hold the years. The five category arrays
 * are cached after their first request, and GetDirectTotalCosts adds them together.
 */
using System.Collections;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Store;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Components;
using RalnoTo.Questor.Domain.Opex;
using RalnoTo.Questor.Domain.Scheduling;
using IO = System.IO;

namespace RalnoTo.Questor.Domain.Persistence
{
	/// <summary>
	/// Helper class to calculate all types of cost for validation of opex reports.
	/// </summary>
	internal class OpexSummaryHelper
	{
		private IEnumerable<IOpexSummary> _opexes;
		/// <summary>
		/// Taken from the last summary enumerated, so every result array has this many years plus
		/// one.
		/// </summary>
		private int _opexDurationYears;
		
		/// <summary>
		/// Each category array stays null until its getter first runs and is then reused, including
		/// by GetDirectTotalCosts.
		/// </summary>
		private double[] _operatingPersonnelCosts;
		private double[] _inspectionMaintenanceCosts;
		private double[] _logisticsConsumablesCosts;
		private double[] _insuranceCosts;
		private double[] _wellCosts;
		private double[] _co2EmissionCosts;

		private const int _totalsColumn = 5;
		/// <summary>
		/// Year i of a row is read from column _firstYearColumn + i - 1; for example, year 3 comes
		/// from column 8.
		/// </summary>
		private const int _firstYearColumn = 6;

		/// <summary>
		/// The sequence is enumerated here and again on every GetCosts call, so it must be safe to
		/// enumerate more than once.
		/// </summary>
		public OpexSummaryHelper(IEnumerable<IOpexSummary> opexes)
		{
			this._opexes = opexes;
			this._opexDurationYears = this.GetOpexDurationYears(opexes);
		}

		private delegate int GetRowMethod(IOpexSummary summary);
		public double[] GetTotalCosts()
		{
			// Reads the row just above the one RowGT returns, and is not cached, unlike the
			// category getters.
			GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowGT() - 1; };
			return GetCosts(getRowMethod);
		}
		public double[] GetOperatingPersonnelCosts()
		{
			if (this._operatingPersonnelCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowOP(); };
				this._operatingPersonnelCosts = this.GetCosts(getRowMethod);
			}
			return this._operatingPersonnelCosts;
		}

		public double[] GetInspectionMaintenanceCosts()
		{
			if (this._inspectionMaintenanceCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowIM(); };
				this._inspectionMaintenanceCosts = this.GetCosts(getRowMethod);
			}
			return this._inspectionMaintenanceCosts;
		}

		public double[] GetLogisticsConsumablesCosts()
		{
			if (this._logisticsConsumablesCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowLC(); };
				this._logisticsConsumablesCosts = this.GetCosts(getRowMethod);
			}
			return this._logisticsConsumablesCosts;
		}
		public double[] GetWellCosts()
		{
			if (this._wellCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowWC(); };
				this._wellCosts = this.GetCosts(getRowMethod);
			}
			return this._wellCosts;
		}

		public double[] GetCO2EmissionsCosts()
		{
			if (this._co2EmissionCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowCO2(); };
				this._co2EmissionCosts = this.GetCosts(getRowMethod);
			}
			return this._co2EmissionCosts;
		}


		public double[] GetInsuranceCosts()
		{
			if (this._insuranceCosts == null)
			{
				GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowIN(); };
				this._insuranceCosts = this.GetCosts(getRowMethod);
			}
			return this._insuranceCosts;
		}

		/// <summary>
		/// Adds only five categories; CO2 emission costs, field project costs, tariffs and leases
		/// are not included.
		/// </summary>
		public double[] GetDirectTotalCosts()
		{
			var totalCosts = new double[this._opexDurationYears + 1];
			this.AddArray(totalCosts, this.GetOperatingPersonnelCosts());
			this.AddArray(totalCosts, this.GetInspectionMaintenanceCosts());
			this.AddArray(totalCosts, this.GetLogisticsConsumablesCosts());
			this.AddArray(totalCosts, this.GetInsuranceCosts());
			this.AddArray(totalCosts, this.GetWellCosts());
			return totalCosts;
		}

		public double[] GetFieldProjectCosts()
		{
			GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowFP(); };
			return GetCosts(getRowMethod);
		}

		public double[] GetTariffsPaid()
		{
			GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowTariffPaid(); };
			return GetCosts(getRowMethod);
		}

		public double[] GetTariffsReceived()
		{
			GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowTariffReceived(); };
			return GetCosts(getRowMethod);
		}

		public double[] GetLeases()
		{
			GetRowMethod getRowMethod = delegate(IOpexSummary summary) { return summary.RowLeases(); };
			return GetCosts(getRowMethod);
		}

		private int GetOpexDurationYears(IEnumerable<IOpexSummary> opexes)
		{
			var opexDurationYears = 0;
			foreach(IOpexSummary summary in opexes)
			{
				// Each summary overwrites the previous value, so the last one wins; an empty
				// sequence gives 0 and arrays of length 1.
				opexDurationYears = summary.OpexDurationYears();
			}
			return opexDurationYears;
		}

		private double[] GetCosts(GetRowMethod getRowMethod)
		{
			var iLength = this._opexDurationYears + 1;
			var yearNo = 0;
			var costs = new double[iLength];

			foreach (IOpexSummary summary in this._opexes)
			{
				var spreadSheet = summary.OpexSheet.Cells;
				var row = getRowMethod(summary);

				// A negative row skips that summary, so it adds nothing to any index.
				if (row >= 0)
				{
					//Total costs - always the same across all opexes
					var value = (double)spreadSheet[row, _totalsColumn].Value;
					// yearNo is never changed, so this always adds into index 0, which sums the
					// totals column across summaries.
					costs[yearNo] += value;

					//Costs across years for each opex
					for (var i = 1; i <= this._opexDurationYears; i++)
					{
						// Unboxing with (double) throws if a cell's Value is not a boxed double,
						// including when it is null.
						value = (double)spreadSheet[row, _firstYearColumn + i - 1].Value;
						costs[i] += value;
					}
				}
			}
			return costs;
		}

		/// <summary>
		/// Adds element by element in place into source; arrayToAdd must be at least as long as
		/// source.
		/// </summary>
		private void AddArray(double[] source, double[] arrayToAdd)
		{
			for (var yearNo = 0; yearNo< source.Length;yearNo++  )
			{
				source[yearNo] += arrayToAdd[yearNo];
			}
		}
	}
}
