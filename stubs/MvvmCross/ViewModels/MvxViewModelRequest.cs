// Stand-in for MvvmCross's navigation request types (Cirrious.MvvmCross.ViewModels): MvxViewModelRequest,
// MvxRequestedBy (with the call back this project's views and view models use) and presentation hints.
using System;
using System.Collections.Generic;

namespace Cirrious.MvvmCross.ViewModels
{
    public enum MvxRequestedByType
    {
        Unknown,
        Bookmark,
        UserAction,
        Other
    }

    public class MvxRequestedBy
    {
        /// <summary>
        /// Unlike MvvmCross, which keeps one shared static instance here, this stub builds a new
        /// object on each read, so a change made to one is not seen through the next read.
        /// </summary>
        public static MvxRequestedBy Unknown { get { return new MvxRequestedBy(MvxRequestedByType.Unknown); } }

        public MvxRequestedBy() : this(MvxRequestedByType.Unknown) { }

        public MvxRequestedBy(MvxRequestedByType type, string additionalInfo = null)
        {
            Type = type;
            AdditionalInfo = additionalInfo;
        }

        public MvxRequestedByType Type { get; set; }
        public string AdditionalInfo { get; set; }

        /// <summary>Called back by the shown view model, typically when it closes.</summary>
        public Action<object> CallBack { get; set; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
            RequestedBy = MvxRequestedBy.Unknown;
        }

        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle == null ? null : parameterBundle.Data;
            PresentationValues = presentationBundle == null ? null : presentationBundle.Data;
            RequestedBy = requestedBy ?? MvxRequestedBy.Unknown;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
        public MvxRequestedBy RequestedBy { get; set; }
    }

    public abstract class MvxPresentationHint
    {
        protected MvxPresentationHint() : this(new MvxBundle()) { }

        protected MvxPresentationHint(IMvxBundle body)
        {
            Body = body;
        }

        public IMvxBundle Body { get; private set; }
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }
}
