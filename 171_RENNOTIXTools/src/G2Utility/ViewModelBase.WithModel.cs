/*
 * Binds a view model to one model instance and answers IsViewModelFor by equality with it. The
 * same source is handed to the base constructor for change forwarding and kept here for the
 * comparison.
 */
namespace RENNOTIX.Tools.G2Utility
{
    //__________________________________________________________________________
    //
    public class ViewModelBase<T, T_MODEL> : ViewModelBase<T> 
        where T_MODEL : System.ComponentModel.INotifyPropertyChanged
    {
        protected readonly T_MODEL model;

        //______________________________________________________________________
        //
        public override bool IsViewModelFor<MODEL>(MODEL model)
        {
            // The parameter shadows the field, so this.model is needed. The field is compared
            // through Equals, so a model type that overrides Equals can match an equal but
            // distinct instance.
            return this.model.Equals(model);
        }

        //______________________________________________________________________
        //
        protected ViewModelBase(T_MODEL source)
            : base(source)
        {
            this.model = source;
        }
    }
}
