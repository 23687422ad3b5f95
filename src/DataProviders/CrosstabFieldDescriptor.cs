/*
 * Exposes one crosstab field to data binding. The constructor maps the field name to a usage once,
 * and GetValue then reads the matching member of the CrosstabDataProvider passed as the component.
 */
using System;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.DataProviders {
    internal class CrosstabFieldDescriptor : ChartFX.WinForms.Internal.TypedDescriptor {
        string fieldName;
        FieldUsage usage;

        public CrosstabFieldDescriptor(String fieldName, Type fieldType) : base(fieldName, fieldType) {
            this.fieldName = fieldName;
            // Names are matched case-sensitively. Both "Label" and "XValue" select the label
            // usage, and any other name leaves usage at its default value.
            switch (this.fieldName) {
                case "Series":
                    usage = FieldUsage.Series;
                    return;
                case "Point":
                    usage = FieldUsage.Point;
                    return;
                case "Value":
                    usage = FieldUsage.Value;
                    return;
                case "FromValue":
                    usage = FieldUsage.FromValue;
                    return;
                case "Label":
                case "XValue":
                    usage = FieldUsage.Label;
                    return;
            }
        }

        public override object GetValue(object component) {
            // The component must be the provider itself; any other object throws
            // InvalidCastException here.
            var provider = (CrosstabDataProvider) component;
            switch (usage) {
                case FieldUsage.Label:
                    return provider.lastKey;

                case FieldUsage.Value:
                    // A missing value yields null, so binding sees no data instead of valueNumber.
                    if (provider.hasMissingValue) {
                        return null;
                    }
                    return provider.valueNumber;

                case FieldUsage.FromValue:
                    if (provider.hasMissingFromValue) {
                        return null;
                    }
                    return provider.fromValue;

                case FieldUsage.Series:
                    return provider.seriesCounter;

                case FieldUsage.Point:
                    return provider.pointCounter;
            }
            // Reached only when usage matches none of the five cases above.
            throw new Exception(string.Format(ResourceStrings.GetString("InvalidCrossTabField"), usage));
        }
    }
}
