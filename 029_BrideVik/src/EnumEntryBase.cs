/*
 * Pairs an enum value with its localized display name. Initialize casts the boxed value to TEnum,
 * so a value of another type throws InvalidCastException.
 */
namespace BrideVik
{
	public class EnumEntryBase<TEnum> : IEnumEntry where TEnum : struct
	{
		public virtual string TextIdPrefix
		{
			get { return "Entries."; }
		}
		
		public IMultiLanguageText DisplayName { get; protected set; }
	
		public TEnum Value { get; protected set; }

		public object ObjectValue
		{
			get { return this.Value; }
		}

		public void Initialize(object value, IMultiLanguageText text)
		{
			Value = (TEnum)value;
			DisplayName = text;
		}
	}
}
