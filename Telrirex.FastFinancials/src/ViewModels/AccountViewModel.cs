/*
 * Holds one account row's number, name, amount, budget and display flags for data binding. Setters
 * raise change notification through the base class only when the value differs. Four read-only
 * properties turn Amount and Budget into display strings the first time they are read and keep the
 * result, and they give empty text when the account has no balance.
 */
using System.Reflection;

using GartaDex;

namespace Telrirex.FastFinancials.ViewModels
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    internal class AccountViewModel : ViewModelBase
    {
        /// <summary>
        /// Three-section custom format for positive, negative and zero values: 1234.5 gives
        /// "1,234.50", -1234.5 gives "(1,234.50)" and 0 gives "-".
        /// </summary>
        private const string AccountingNumberFormat = "#,##0.00;(#,##0.00);-";
        /// <summary>
        /// Standard percent format with two decimals that multiplies by 100, so 0.125 shows as
        /// 12.50 with a culture-dependent percent sign.
        /// </summary>
        private const string PercentNumberFormat = "P2";
        private const string NonValueRepresentation = "-";
        
        private string myNumber;
        private string myName;
        private double myAmount;
        private double myBudget;
        private bool myHasBalance;
        private int myIndentLevel;

        private bool myIsSelected;
        private bool myIsBold;

        /// <summary>
        /// Cached display strings, where null means not yet computed. Each getter fills its field
        /// from the current Amount, Budget and HasBalance and returns the stored string on later
        /// reads.
        /// </summary>
        private string myFormattedAmount;
        private string myFormattedBudget;
        private string myFormattedVariance;
        private string myFormattedVariancePercent;
        
        /// <summary>
        /// Assigning an equal value raises no PropertyChanged, so rebinding the same data causes no
        /// UI update.
        /// </summary>
        public string Number
        {
            get { return myNumber; }
            set { if (myNumber != value) { myNumber = value; OnPropertyChanged(nameof(Number)); } }
        }
        
        public string Name
        {
            get { return myName; }
            set { if (myName != value) { myName = value; OnPropertyChanged(nameof(Name)); } }
        }

        public double Amount
        {
            get { return myAmount; }
            set { if (myAmount != value) { myAmount = value; OnPropertyChanged(nameof(Amount)); } }
        }

        public double Budget
        {
            get { return myBudget; }
            set { if (myBudget != value) { myBudget = value; OnPropertyChanged(nameof(Budget)); } }
        }

        public string FormattedAmount
        {
            get
            {
                if (this.myFormattedAmount == null)
                {
                    this.myFormattedAmount = this.HasBalance ? this.Amount.ToString(AccountingNumberFormat) : string.Empty;
                }

                return this.myFormattedAmount;
            }
        }

        public string FormattedBudget
        {
            get
            {
                if (this.myFormattedBudget == null)
                {
                    this.myFormattedBudget = this.HasBalance ? this.Budget.ToString(AccountingNumberFormat) : string.Empty;
                }

                return this.myFormattedBudget;
            }
        }

        public string FormattedVariance
        {
            get
            {
                if (this.myFormattedVariance == null)
                {
                    // Variance is Amount minus Budget: Amount 900 and Budget 1000 give -100, which
                    // shows as "(100.00)".
                    this.myFormattedVariance =
                        this.HasBalance ? (this.Amount - this.Budget).ToString(AccountingNumberFormat) : string.Empty;
                }

                return this.myFormattedVariance;
            }
        }

        public string FormattedVariancePercent
        {
            get
            {
                if (this.myFormattedVariancePercent == null)
                {
                    if (!this.HasBalance)
                    {
                        this.myFormattedVariancePercent = string.Empty;
                    }
                    else
                    {
                        // With a zero budget the ratio stays 0 rather than dividing by zero, so it
                        // shows as the dash below.
                        double variancePercent = 0;
                        if (this.Budget != 0)
                        {
                            // Ratio against the budget: Amount 110 and Budget 100 give 0.1, shown
                            // as 10.00 percent. A negative budget flips the sign, so Amount 110
                            // and Budget -100 give -2.1.
                            variancePercent = (this.Amount - this.Budget) / this.Budget;
                        }

                        // A zero budget and an exact match (Amount 100, Budget 100) both produce 0
                        // and show "-", as the zero section of the accounting format does.
                        this.myFormattedVariancePercent = variancePercent != 0
                            ? variancePercent.ToString(PercentNumberFormat)
                            : NonValueRepresentation;
                    }
                }

                return this.myFormattedVariancePercent;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this account has a balance.
        /// </summary>
        public bool HasBalance
        {
            get { return this.myHasBalance; }
            set { if (this.myHasBalance != value) { this.myHasBalance = value; this.OnPropertyChanged(nameof(this.HasBalance)); } }
        }

        /// <summary>
        /// Gets or sets the indent level. 0 is the first level.
        /// </summary>
        public int IndentLevel
        {
            get { return this.myIndentLevel; }
            set { if (this.myIndentLevel != value) { this.myIndentLevel = value; this.OnPropertyChanged(nameof(this.IndentLevel)); } }
        }

        public bool IsBold
        {
            get { return this.myIsBold; }
            set { if (this.myIsBold != value) { this.myIsBold = value; this.OnPropertyChanged(nameof(this.IsBold)); } }
        }

        public bool IsSelected
        {
            get { return this.myIsSelected; }
            set { if (this.myIsSelected != value) { this.myIsSelected = value; this.OnPropertyChanged(nameof(this.IsSelected)); } }
        }
    }
}
