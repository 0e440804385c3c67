/*
 * WPF value converter base that maps model objects to view models for bindings and back. Convert
 * and ConvertBack pass through values already of the target type. Either returns UnsetValue for
 * other types or null. Derived mappers supply TryGetViewModel and may override TryGetModel. A
 * failed Result is logged as a "DataBinding" warning, and the binding receives UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.WPF.UIUtility
{
    public abstract class ViewModelMapper<T_MODEL, T_VIEWMODEL> : IValueConverter
        where T_MODEL : class
        where T_VIEWMODEL : class
    {
        #region Construction...

        //______________________________________________________________________
        //
        protected ViewModelMapper()
        {
        }

        #endregion

        #region IValueConverter...

        private const string EXTRACTION_FAILURE = "Extracting model FAILED: ViewModel '{0}' does not support extracting its model.";

        //______________________________________________________________________
        //
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Checked before the model test, so for ViewModelIdentityMapper, where both types are
            // the same, Convert returns the value here and never calls TryGetViewModel.
            if (value as T_VIEWMODEL != null)
            {
                return value;
            }

            T_MODEL model = value as T_MODEL;
            if (model == null)
            {
                // UnsetValue tells the binding no value was produced, so it falls back to its
                // fallback or default value; null input also ends here.
                return DependencyProperty.UnsetValue;
            }

            var resultVM = TryGetViewModel(model);
            if (resultVM.IsValid)
            {
                return resultVM.Payload;
            }

            // Failures are traced rather than thrown, so a failed mapping leaves the bound
            // property unset.
            TraceSink.TraceWarning("DataBinding", resultVM.Information.ToString());
            return DependencyProperty.UnsetValue;
        }

        //______________________________________________________________________
        //
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value as T_MODEL != null)
            {
                // Mirrors Convert: a model is passed back unchanged, and only a view model goes
                // through TryGetModel.
                return value;
            }

            T_VIEWMODEL viewmodel = value as T_VIEWMODEL;
            if (viewmodel == null)
            {
                return DependencyProperty.UnsetValue;
            }

            var resultM = TryGetModel(viewmodel);
            if (resultM.IsValid)
            {
                return resultM.Payload;
            }

            TraceSink.TraceWarning("DataBinding", resultM.Information.ToString());
            return DependencyProperty.UnsetValue;
        }

        //______________________________________________________________________
        //
        public abstract Result<T_VIEWMODEL> TryGetViewModel(T_MODEL model);

        //______________________________________________________________________
        //
        public T_VIEWMODEL GetViewModel(T_MODEL model)
        {
            var result = TryGetViewModel(model);
            if (!result.IsValid)
            {
                // For a class type the default is null, so callers that need the failure details
                // should call TryGetViewModel.
                return default(T_VIEWMODEL);
            }
            return result.Payload;
        }

        //______________________________________________________________________
        //
        public virtual bool IsViewModelFor(T_VIEWMODEL viewModel, T_MODEL model)
        {
            var iViewModel = viewModel as IViewModel;

            // Requires T_VIEWMODEL instances to implement IViewModel; mappers whose view models do
            // not implement it must override this method.
            G2Debug.AssertNotNull(iViewModel, "If T_VIEWMODEL does not implement IViewModel, the ViewModelMapper must override .IsViewModelFor(T_VIEWMODEL, T_MODEL)");

            return iViewModel.IsViewModelFor(model);
        }

        //__________________________________________________________________________
        //
        protected virtual Result<T_MODEL> TryGetModel(T_VIEWMODEL viewModel)
        {
            // Unless overridden, extraction always fails with a message naming the view model
            // type, so ConvertBack traces a warning and yields UnsetValue.
            return(Result<T_MODEL>) Result.Failure(EXTRACTION_FAILURE, typeof(T_VIEWMODEL).ToString());
        }
        #endregion
    }

    //__________________________________________________________________________
    //
    public class ViewModelIdentityMapper<T_MODEL> : ViewModelMapper<T_MODEL, T_MODEL>
        where T_MODEL : class
    {
        //______________________________________________________________________
        //
        public override Result<T_MODEL> TryGetViewModel(T_MODEL model)
        {
            // The model itself serves as its view model, so conversion always succeeds.
            return Result.Success(model);
        }

        //______________________________________________________________________
        //
        public override bool IsViewModelFor(T_MODEL viewModel, T_MODEL model)
        {
            // With only a class constraint, == compares references, so only the same instance
            // counts.
            return viewModel == model;
        }
    }
}
