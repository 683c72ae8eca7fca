namespace Configurator.Shared.Functional {
    /// <summary>
    /// Base class for creating an immutable value object
    /// </summary>
    /// <typeparam name="T">The type of value object</typeparam>
    public abstract class ValueObject<T> where T : ValueObject<T> {
        protected abstract bool EqualsCore(T other);

        protected abstract int GetHashCodeCore();

        public override bool Equals(object obj) {
            var valueObject = obj as T;

            // ReferenceEquals skips any overloaded == on T; a null or different-type object is
            // never equal.
            if (ReferenceEquals(valueObject, null)) {
                return false;
            }

            return EqualsCore(valueObject);
        }

        public override int GetHashCode() {
            // Subclasses must keep this consistent with EqualsCore so that equal objects give
            // equal hash codes.
            return GetHashCodeCore();
        }
    }
}
