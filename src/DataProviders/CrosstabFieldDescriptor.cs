using System;
using ChartFX.WinForms.Internal;

namespace ChartFX.WinForms.DataProviders {
    internal class CrosstabFieldDescriptor : ChartFX.WinForms.Internal.TypedDescriptor {
        string fieldName;
        FieldUsage usage;

        public CrosstabFieldDescriptor(String fieldName, Type fieldType) : base(fieldName, fieldType) {
            this.fieldName = fieldName;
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
            var info = (CrosstabDataProvider) component;
            switch (usage) {
                case FieldUsage.Label:
                    return info.lastKey;

                case FieldUsage.Value:
                    if (info.hasMissingRows) {
                        return null;
                    }
                    return info.fromValue;

                case FieldUsage.FromValue:
                    if (info.hasMissingValues) {
                        return null;
                    }
                    return info.valueNumber;

                case FieldUsage.Series:
                    return info.seriesCounter;

                case FieldUsage.Point:
                    return info.pointCounter;
            }
            throw new Exception(string.Format(ResourceStrings.GetString("InvalidCrossTabField"), usage));
        }
    }
}
