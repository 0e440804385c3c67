using System.Collections.Generic;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// A model object that belongs to an owner and can be attached to it and detached from it
    /// again. OnAttach/OnDetach keep the owner's lists in sync.
    /// </summary>
    public abstract class DetachableModelBase<TOwner> : ModelBase, IDetachable
        where TOwner : class
    {
        private TOwner _owner;
        private bool _isAttached;

        public TOwner Owner
        {
            get { return _owner; }
        }

        public bool IsAttached
        {
            get { return _isAttached; }
        }

        public bool Attach()
        {
            if(_isAttached)
                return true;

            if(_owner == null || !OnAttach())
                return false;

            SetPropertyInternal(ref _isAttached, true, "IsAttached");
            return true;
        }

        public void Detach()
        {
            Detach(null);
        }

        public void Detach(IList<IDetachable> dependencies)
        {
            if(!_isAttached)
                return;

            OnDetach(dependencies);
            SetPropertyInternal(ref _isAttached, false, "IsAttached");
        }

        protected void SetOwnerInternal(TOwner owner)
        {
            _owner = owner;
        }

        protected abstract bool OnAttach();

        protected abstract void OnDetach(IList<IDetachable> dependencies);
    }
}
