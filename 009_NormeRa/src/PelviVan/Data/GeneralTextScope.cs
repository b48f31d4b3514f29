/*
 * Provides exactly three scope values, transaction, user group and user, each wrapping a byte,
 * with localized display text. Implicit conversions turn a scope into its byte and a byte back
 * into the shared instance. The constructor is private, so AllScopes holds every instance there
 * is.
 */
using Common.UI.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Tomers.WPF.Localization;
using Common.Utils;

namespace NormeRa.PelviVan.Data
{
    public class GeneralTextScope : ViewModelBase
    {
        // Transaction
        public const int ScopeTransactionByte = 0;
        /// <summary>
        /// The int constant converts implicitly to the byte parameter because it is a constant
        /// within byte range.
        /// </summary>
        public static readonly GeneralTextScope Transaction = new GeneralTextScope(ScopeTransactionByte);

        // Statndard UserGroups
        public const int ScopeUserGroupByte = 1;
        public static readonly GeneralTextScope UserGroup = new GeneralTextScope(ScopeUserGroupByte);

        // User
        public const int ScopeUserByte = 2;
        public static readonly GeneralTextScope User = new GeneralTextScope(ScopeUserByte);

        /// <summary>
        /// Must stay after the three fields above: static initializers run in textual order, so
        /// declaring this collection earlier would fill it with nulls.
        /// </summary>
        public static readonly Collection<GeneralTextScope> AllScopes = new Collection<GeneralTextScope>
        {
            Transaction,
            UserGroup,
            User
        };

        private byte _scopeInt;

        private GeneralTextScope(byte scopeByte) 
        { 
            ScopeByte = scopeByte;
        }

        public byte ScopeByte
        {
            get { return _scopeInt; }
            // Setting the value also raises a Display change, because the display text is derived
            // from it.
            private set
            {
                _scopeInt = value;
                OnPropertyChanged("ScopeByte");
                OnPropertyChanged("Display");
            }
        }

        public override string Display
        {
            get
            {
                switch(ScopeByte)
                {
                    case ScopeTransactionByte:
                        return LanguageDictionary.Current.Translate<string>("Loc.Sales.GeneralTextScope.Transaction", "Text", "Transaction");
                    case ScopeUserGroupByte:
                        return LanguageDictionary.Current.Translate<string>("Loc.Sales.GeneralTextScope.UserGroup", "Text", "User group");
                    case ScopeUserByte:
                        return LanguageDictionary.Current.Translate<string>("Loc.Sales.GeneralTextScope.User", "Text", "User");
                    // Any byte outside 0–2 shows "error".
                    default:
                        return "error";
                }
            }
        }

        public static implicit operator byte(GeneralTextScope scope)
        {
            // Converting a null scope throws instead of producing a default byte.
            if(scope == null) throw new ArgumentNullException("scope");
            return scope.ScopeByte;
        }

        public static implicit operator GeneralTextScope(byte scopeByte)
        {
            // Unknown bytes give null; for example, (GeneralTextScope)(byte)5 is null.
            // SingleOrDefault would throw if two scopes shared a byte.
            return AllScopes.SingleOrDefault(o => o.ScopeByte == scopeByte);
        }

        public override string ToString()
        {
            return Display;
        }
    }
}
