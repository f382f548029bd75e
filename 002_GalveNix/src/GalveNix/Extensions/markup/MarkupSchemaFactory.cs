/*
 * Builds a MapGuide feature schema named MarkupSchema that holds one class, Markup, for storing
 * markup shapes. CreateMarkupSchema calls CreateMarkupClass, which gets each property from the
 * small factory methods and adds them in this order: ID, UID, Text, ReverseText, ProjectId and
 * Geometry. Each call creates new definition objects, so separate schemas share no state.
 */
using System;
using OSGeo.MapGuide;

namespace GalveNix.Extensions.markup
{
    public class MarkupSchemaFactory
    {
        /// <summary>
        /// ID is generated by the data store and is read-only, so inserts leave it out;
        /// CreateMarkupClass also makes it the identity property.
        /// </summary>
        public static MgDataPropertyDefinition CreateIDProperty()
        {
            MgDataPropertyDefinition idProp = new MgDataPropertyDefinition("ID");
            idProp.SetDataType(MgPropertyType.Int32);
            idProp.SetReadOnly(true);
            idProp.SetNullable(false);
            idProp.SetAutoGeneration(true);

            return idProp;
        }

        public static MgDataPropertyDefinition CreateIntProperty(string name, bool autoGeneration)
        {
            MgDataPropertyDefinition idProp = new MgDataPropertyDefinition(name);
            idProp.SetDataType(MgPropertyType.Int32);
            // Only a generated value is read-only; the caller supplies the others, as ProjectId.
            idProp.SetReadOnly(autoGeneration);
            idProp.SetNullable(false);
            idProp.SetAutoGeneration(autoGeneration);

            return idProp;
        }

        /// <summary>
        /// Only the type and length are set here; nullability and read-only status keep the library
        /// defaults. The name is fixed, so a class can hold only one property made by this method.
        /// </summary>
        public static MgDataPropertyDefinition CreateTextProperty(int length)
        {
            MgDataPropertyDefinition textProp = new MgDataPropertyDefinition("Text");
            textProp.SetDataType(MgPropertyType.String);
            textProp.SetLength(length);

            return textProp;
        }

        public static MgDataPropertyDefinition CreateReverseTextProperty(int length)
        {
            MgDataPropertyDefinition revtextProp = new MgDataPropertyDefinition("ReverseText");
            revtextProp.SetDataType(MgPropertyType.String);
            revtextProp.SetLength(length);

            return revtextProp;
        }

        /// <summary>
        /// geomType is a set of MgFeatureGeometricType flags combined with |, listing the shapes
        /// this property accepts.
        /// </summary>
        public static MgGeometricPropertyDefinition CreateGeometryProperty(int geomType)
        {
            MgGeometricPropertyDefinition geomProp = new MgGeometricPropertyDefinition("Geometry");
            geomProp.SetGeometryTypes(geomType);
            geomProp.SetHasElevation(false);
            geomProp.SetHasMeasure(false);
            geomProp.SetReadOnly(false);
            // The geometry refers to the spatial context named LL84 in the data store that
            // receives this schema.
            geomProp.SetSpatialContextAssociation("LL84");

            return geomProp;
        }

        public static MgClassDefinition CreateMarkupClass()
        {
            MgClassDefinition clsDef = new MgClassDefinition();
            clsDef.SetName("Markup");

            /* Properties */
            MgPropertyDefinitionCollection clsProps = clsDef.GetProperties();

            /* ID Property */
            MgDataPropertyDefinition idProp = CreateIDProperty();
            clsProps.Add(idProp);

            /* UID Property */
            MgDataPropertyDefinition uidProp = CreateIntProperty("UID", true);
            clsProps.Add(uidProp);

            /* Text */
            MgDataPropertyDefinition textProp = CreateTextProperty(255);
            clsProps.Add(textProp);

            /* ReverseText */
            MgDataPropertyDefinition revtextProp = CreateReverseTextProperty(255);
            clsProps.Add(revtextProp);

            /* ProjectId */
            MgDataPropertyDefinition projProp = CreateIntProperty("ProjectId", false);
            clsProps.Add(projProp);

            /* Geometry */
            MgGeometricPropertyDefinition geomProp = CreateGeometryProperty(MgFeatureGeometricType.Point | MgFeatureGeometricType.Curve | MgFeatureGeometricType.Surface);
            clsProps.Add(geomProp);

            // The same idProp object goes into both collections, because an identity property must
            // also be a regular property of the class.
            MgPropertyDefinitionCollection idProps = clsDef.GetIdentityProperties();
            idProps.Add(idProp);

            //For now, GetDefaultGeometryPropertyName is called as though schema is created.
            //Otherwise it will give error when accessing the MgLayer.GetMgFeatureSchema().
            clsDef.SetDefaultGeometryPropertyName("Geometry");

            return clsDef;
        }

        public static MgFeatureSchema CreateMarkupSchema()
        {
            MgFeatureSchema schema = new MgFeatureSchema();
            schema.SetName("MarkupSchema");
            // The schema holds just this one class.
            schema.GetClasses().Add(CreateMarkupClass());

            return schema;
        }
    }
}
