using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// ProtocolViewModel.
    /// </summary>
    public class ProtocolViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<ProtocolListItem> Items { get; private set; }

        /// <summary>
        /// Gets the show all command.
        /// </summary>
        /// <value>The show all command.</value>
        public ICommand ShowAllCommand { get; }

        /// <summary>
        /// Gets the show warnings command.
        /// </summary>
        /// <value>The show warnings command.</value>
        public ICommand ShowWarningsCommand { get; }

        /// <summary>
        /// Gets the show errors command.
        /// </summary>
        /// <value>The show errors command.</value>
        public ICommand ShowErrorsCommand { get; }

        /// <summary>
        /// Gets the show infos command.
        /// </summary>
        /// <value>The show infos command.</value>
        public ICommand ShowInfosCommand { get; }

        /// <summary>
        /// Gets the show debug command.
        /// </summary>
        /// <value>The show debug command.</value>
        public ICommand ShowDebugCommand { get; }

        /// <summary>
        /// Gets the show trace command.
        /// </summary>
        /// <value>The show trace command.</value>
        public ICommand ShowTraceCommand { get; }

        /// <summary>
        /// Gets the show details command.
        /// </summary>
        /// <value>The show details command.</value>
        public ICommand ShowDetailsCommand { get; }

        /// <summary>
        /// Gets the send as email command.
        /// </summary>
        /// <value>The send as email command.</value>
        public ICommand SendAsEmailCommand { get; }

        /// <summary>
        /// Gets or sets the item count.
        /// </summary>
        /// <value>The item count.</value>
        public int ItemCount
        {
            get => mItemCount;
            set => SetProperty(ref mItemCount, value);
        }
        protected int mItemCount;

        /// <summary>
        /// Gets or sets the eas3 calls.
        /// </summary>
        /// <value>The eas3 calls.</value>
        public int Eas3Calls
        {
            get => mEas3Calls;
            set => SetProperty(ref mEas3Calls, value);
        }
        protected int mEas3Calls;

        /// <summary>
        /// Gets or sets the eas3 failed calls.
        /// </summary>
        /// <value>The eas3 failed calls.</value>
        public int Eas3FailedCalls
        {
            get => mEas3FailedCalls;
            set => SetProperty(ref mEas3FailedCalls, value);
        }
        protected int mEas3FailedCalls;

        /// <summary>
        /// Gets or sets the details visible.
        /// </summary>
        /// <value>The details visible.</value>
        public bool DetailsVisible
        {
            get => mDetailsVisible;
            set => SetProperty(ref mDetailsVisible, value);
        }
        protected bool mDetailsVisible;

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details
        {
            get => mDetails;
            set => SetProperty(ref mDetails, value);
        }
        protected string mDetails = string.Empty;

        /// <summary>
        /// Gets or sets the level filter.
        /// </summary>
        /// <value>The level filter.</value>
        protected int? mLevelFilter;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolViewModel" /> class.
        /// </summary>
        /// <param name="protocolService">Protocol service.</param>
        /// <param name="actionService">Action service.</param>
        public ProtocolViewModel(IProtocolService protocolService, IEas3ActionService actionService) : base(protocolService, actionService)
        {
            Items = new ObservableCollection<ProtocolListItem>(mProtocolService.GetAsListItems());
            ItemCount = Items.Count();

            ShowAllCommand = new Command(() =>
            {
                UpdateItems();
            });

            ShowInfosCommand = new Command(() =>
            {
                UpdateItems(2);
            });

            ShowWarningsCommand = new Command(() =>
            {
                UpdateItems(3);
            });

            ShowErrorsCommand = new Command(() =>
            {
                UpdateItems(4);
            });

            ShowDebugCommand = new Command(() =>
            {
                UpdateItems(1);
            });

            ShowTraceCommand = new Command(() =>
            {
                UpdateItems(0);
            });

            SendAsEmailCommand = new Command(async () =>
            {
                if (await mProtocolService.SendAsEmail(mLevelFilter))
                {
                    SetMessage(Resources.AppResource.EmailSent);
                }
            });

            ShowDetailsCommand = new Command((e) =>
            {
                DetailsVisible = true;
            });
        }

        /// <summary>
        /// Updates the items.
        /// </summary>
        protected void UpdateItems(int? level = null)
        {
            mLevelFilter = level;

            Items.Clear();

            foreach (var item in mProtocolService.GetAsListItems(level))
            {
                Items.Add(item);
            }
        }

        public override void OnDisappearing()
        {
            
        }

        public override void OnAppearing()
        {
            Eas3Calls = Eas3Globals.Eas3Calls;
            Eas3FailedCalls = Eas3Globals.Eas3FailedCalls;
        }
    }
}
