/*
 * Context command whose applicability test and action are supplied as delegates. The shorter
 * constructors chain to the full one, filling a missing caption or tooltip with an empty string
 * and a missing image with null.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TelmeVex.ContextTools
{
	public class DelegatedContextCommand : ContextCommand
    {
        public DelegatedContextCommand(string id, string caption, AppliableForDelegate appliableforfunc, InvokeDelegate invokefunc)
            : this(id, caption, null, "", appliableforfunc, invokefunc)
        {
        }
		public DelegatedContextCommand(string id, Image image, AppliableForDelegate appliableforfunc, InvokeDelegate invokefunc)
            : this(id, "", image, "", appliableforfunc, invokefunc)
		{
		}
        public DelegatedContextCommand(string id, Image image, string tooltip, AppliableForDelegate appliableforfunc, InvokeDelegate invokefunc)
            : this(id, "", image, tooltip, appliableforfunc, invokefunc)
        {
        }

        public DelegatedContextCommand(string id, string caption, Image image, string tooltip, AppliableForDelegate appliableforfunc, InvokeDelegate invokefunc)
            : base(id, caption, image, tooltip)
        {
            mAppliableForFunc = appliableforfunc;
            mInvokeFunc = invokefunc;
        }

        protected override bool IsAppliableTo(IEnumerable targets)
        {
            // Without an applicability delegate the command applies to nothing.
            if (mAppliableForFunc == null)
                return false;
            return mAppliableForFunc(this, targets);
        }

        public override void Invoke()
        {
            // Acts on the mTargets held by the base command, passing itself as the first argument.
            mInvokeFunc(this, mTargets);
        }

        private AppliableForDelegate mAppliableForFunc;
        private InvokeDelegate mInvokeFunc;
    }
}
