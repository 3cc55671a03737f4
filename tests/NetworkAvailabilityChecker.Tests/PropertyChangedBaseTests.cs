/*
 * Exercises PropertyChangedBase through a small subclass whose wrappers reach its protected
 * SetValue and OnPropertyChanged overloads, while every raised property name is recorded in order.
 * The tests fix which names are raised, in what order, when IsDirty is set, and when nothing
 * happens at all.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Common;
using Xunit;

namespace NetworkAvailabilityChecker.Tests
{
    /// <summary>
    /// The rules of PropertyChangedBase that NetworkCheckerViewModel rests on.
    /// </summary>
    public class PropertyChangedBaseTests
    {
        private class Model : PropertyChangedBase
        {
            /// <summary>
            /// A public field rather than a property, so the wrappers can pass it by ref to
            /// SetValue.
            /// </summary>
            public int Field;
            private string _name;

            public string Name
            {
                get { return _name; }
                set { SetValue(ref _name, value); }
            }

            public bool SetWithNames(int value, params string[] names)
            {
                return SetValue(ref Field, value, names);
            }

            public bool SetWithoutDirty(int value)
            {
                return SetValue(ref Field, value, "Field", false);
            }

            public void Raise<T>(Expression<Func<T>> property)
            {
                OnPropertyChanged(property);
            }

            public void Raise(string name)
            {
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with a fresh model, a
        /// clear IsDirty and an empty list.
        /// </summary>
        private readonly Model _model = new Model();
        private readonly List<string> _raised = new List<string>();

        public PropertyChangedBaseTests()
        {
            _model.PropertyChanged += (sender, e) => _raised.Add(e.PropertyName);
        }

        [Fact]
        public void SetValueWithNamesRaisesEachThenIsDirty()
        {
            Assert.True(_model.SetWithNames(5, "A", "B"));
            Assert.Equal(5, _model.Field);
            Assert.True(_model.IsDirty);
            Assert.Equal(new[] { "A", "B", "IsDirty" }, _raised);

            _raised.Clear();
            // With the same value SetValue returns false and raises nothing, not even IsDirty.
            Assert.False(_model.SetWithNames(5, "A"));
            Assert.Empty(_raised);
        }

        [Fact]
        public void SetValueWithANullNameArrayKeepsTheOldValue()
        {
            // A null names array makes SetValue return false and leaves the field, the flag and
            // the listeners untouched.
            Assert.False(_model.SetWithNames(7, null));
            Assert.Equal(0, _model.Field);
            Assert.False(_model.IsDirty);
            Assert.Empty(_raised);
        }

        [Fact]
        public void SetValueWithCallerNameRaisesItsOwnNameThenIsDirty()
        {
            _model.Name = "x";
            Assert.True(_model.IsDirty);
            Assert.Equal(new[] { "Name", "IsDirty" }, _raised);

            _raised.Clear();
            _model.Name = "x";
            Assert.Empty(_raised);
        }

        [Fact]
        public void SetValueWithoutFlagDirtyNotifiesOnly()
        {
            // Passing false as the last argument still notifies under the given name but leaves
            // IsDirty false and unraised.
            Assert.True(_model.SetWithoutDirty(3));
            Assert.False(_model.IsDirty);
            Assert.Equal(new[] { "Field" }, _raised);
            Assert.False(_model.SetWithoutDirty(3));
        }

        [Fact]
        public void ExpressionFormRaisesTheMemberNameAndOtherShapesNothing()
        {
            _model.Raise(() => _model.Name);
            // The int field is boxed to object, so the lambda body is a conversion around the
            // member access; the base still finds the name Field.
            _model.Raise<object>(() => _model.Field);
            // A constant body names no member, so nothing is raised.
            _model.Raise(() => 1);
            Assert.Equal(new[] { "Name", "Field" }, _raised);
        }

        [Fact]
        public void AnEmptyNameRaisesNothing()
        {
            _model.Raise(string.Empty);
            // An empty name raises nothing through either the protected or the public entry point.
            _model.RaisePropertyChanged(string.Empty);
            _model.RaisePropertyChanged("Name");
            Assert.Equal(new[] { "Name" }, _raised);
        }
    }
}
