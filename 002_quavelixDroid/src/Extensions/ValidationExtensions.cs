/*
 * Shows server validation errors next to the form fields they belong to. SetValidation links a
 * view to a model property by storing "Validation_" plus the property name in its Tag.
 * ProceedValidations later finds each ModelState's view by that tag under a root view and sets an
 * error on it. States with no matching field go to an optional callback or are joined into a
 * toast, and a general toast is shown for the whole error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using quavelix.Data.Base;
using quavelix.Data.Extensions;
using quavelix.Data.Res;
using Object = Java.Lang.Object;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace quavelix.Droid.Extensions
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// SetValidation and the lookup in ProceedValidations share this prefix; a field matches
        /// only if both use it.
        /// </summary>
        private const string ValidationPrefix = "Validation_";

        public class Notfounds
        {
            public List<HttpMessageBase.ModelState> Items;
        }

        public static void ProceedValidations(
            this Activity activity,
            HttpMessageBase.ResponseError error,
            System.Action<Notfounds> notFound = null)
        {
            if (activity.IsFinishing) return;
            // This overload searches from the ApplicationContainer view. The fragment overload
            // uses the fragment's own view, which is null before that view is created, so the call
            // then does nothing.
            var view = activity.FindViewById(Resource.Id.ApplicationContainer);
            ProceedValidations(activity, view, error, notFound);
        }

        public static void ProceedValidations(
            this Fragment fragment,
            HttpMessageBase.ResponseError error,
            System.Action<Notfounds> notFound = null)
        {
            if (fragment.Activity == null || fragment.Activity.IsFinishing) return;
            ProceedValidations(fragment.Activity, fragment.View, error, notFound);
        }

        /// <summary>
        /// The same, written from the error's side.
        /// </summary>
        public static void ProceedValidations(this HttpMessageBase.ResponseError error, Fragment fragment)
        {
            // No notFound callback is passed, so unmatched states always end in a toast.
            fragment.ProceedValidations(error);
        }

        private static void ProceedValidations(
            Activity activity,
            View view,
            HttpMessageBase.ResponseError error,
            System.Action<Notfounds> notFound = null)
        {
            if (error == null || activity == null || activity.IsFinishing || view == null) return;

            var notFoundStates =
                new List<HttpMessageBase.ModelState>();

            // Only validation errors that carry model states are matched to fields; any other
            // error just shows its message in a toast.
            if (error.IsValidation && error.ModelStates != null)
            {
                // When called off the screen thread, this is only posted, so the unmatched states are
                // handled inside it, once the loop has filled the list.
                activity.RunOnUi(() =>
                {
                    foreach (var state in error.ModelStates)
                    {
                        if (state == null)
                        {
                            continue;
                        }

                        var findView = view.FindViewWithTag(ValidationPrefix + state.Name);
                        if (findView != null)
                        {
                            // The match is on the exact runtime type name. Subclasses with other
                            // names fall to default and are neither marked nor reported as
                            // unmatched.
                            switch (findView.GetType().Name)
                            {
                                case "EditText":
                                    if (!(findView is EditText editText))
                                    {
                                        notFoundStates.Add(state);
                                        break;
                                    }

                                    editText.Error = state.ErrorMessage;
                                    break;
                                case "AppCompatEditText":
                                    if (!(findView is AppCompatEditText appCompatEditText))
                                    {
                                        notFoundStates.Add(state);
                                        break;
                                    }

                                    appCompatEditText.Error = state.ErrorMessage;
                                    break;
                                case "Spinner":
                                    // A Spinner shows the error on its selected item view when
                                    // that view is a TextView; with no such view the state counts
                                    // as unmatched.
                                    if (findView is Spinner spinner)
                                    {
                                        if (spinner.SelectedView is TextView selectedView)
                                        {
                                            selectedView.Error = state.ErrorMessage;
                                        }
                                        else
                                        {
                                            notFoundStates.Add(state);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else notFoundStates.Add(state);
                    }

                    if (notFoundStates.Any())
                    {
                        if (notFound != null)
                        {
                            // callback (warning)
                            notFound(new Notfounds { Items = notFoundStates });
                        }
                        else
                        {
                            // toast (warning)
                            activity.ShowToast(string.Join(", ", notFoundStates.Select(r => r.Name + ": " + r.ErrorMessage)));
                        }
                    }
                });

                // toast (error)
                activity.ShowToast(Strings.Error_ValidationOccurs);
            }
            else
            {
                // toast (error)
                activity.ShowToast(error.Message);
            }
        }

        /// <summary>
        /// A type-safe form of SetValidation(name) that takes the property from an expression such
        /// as x =&gt; x.Email. If no name is found, the tag is left unchanged.
        /// </summary>
        public static void SetValidation<T>(this View view, Expression<System.Func<T, object>> expr)
        {
            var memberName = GetMemberName(expr);
            if (memberName != null)
            {
                view.SetValidation(memberName);
            }
        }

        private static string GetMemberName(this LambdaExpression lambdaExpression)
        {
            var text = lambdaExpression.GetExpressionText();
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            // Used when GetExpressionText gives blank text. The body must be a UnaryExpression, as
            // with a boxed value-type member (x => x.Age), or the cast throws. Its operand prints
            // as "x.Age", and the text after the first dot is kept: start = 2 gives "Age". With no
            // dot, IndexOf returns -1, start is 0, and the whole text is kept.
            var memberName = ((UnaryExpression)lambdaExpression.Body).Operand.ToString();
            var start = memberName.IndexOf(".", System.StringComparison.InvariantCultureIgnoreCase) + 1;
            return memberName.Substring(start, memberName.Length - start);
        }

        public static void SetValidation(this View view, string name)
        {
            // Overwrites any existing Tag, so the view cannot hold other tag data as well.
            view.Tag = ValidationPrefix + name;
        }
    }
}
