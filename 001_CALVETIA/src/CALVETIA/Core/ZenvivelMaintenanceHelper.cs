/*
 * Keeps maintenance records for infrastructure features on a MapGuide map. The constructor takes a
 * project folder from the map definition path. If they are missing, it creates an SDF feature
 * source with maintenance, log and field-order classes, and one filtered layer definition per
 * infrastructure type. It then adds those layers to the runtime map and to the stored map
 * definition. Infrastructure types, and the type chosen for each parent feature source, live in an
 * XML file under the configured data folder; every read reloads that file and every change saves
 * it back. CreateNew copies a parent feature's geometry into a new maintenance row, and
 * DeleteFeature removes a row together with its log entries.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;
using OSGeo.MapGuide;
using GalveNix.Core;

namespace CALVETIA.Core
{
    /// <summary>
    /// Check ModuleAllowed after construction. When it is false the constructor returned early, so
    /// _sdfResId, _layersResId and the maintenance path stay null, and the methods that write
    /// maintenance rows have no source identifier to use.
    /// </summary>
    public class ZenvivelMaintenanceHelper
    {
        #region Private Fields

        /// <summary>
        /// The same constants name the field-order class and its columns in CreateFieldsOrderClass,
        /// and again name them when rows are inserted through CreateOrderEntry and SetOrder, so a
        /// rename has to cover both sides.
        /// </summary>
        private const string __className = "FIELDS_ORDER";
        private const string __fnFeatureClass = "FEAT_CLASS_NAME";
        private const string __fnId = "ID";
        private const string __fnOrderId = "ORDER_ID";
        private const string __fnPropertyName = "PROPERTY_NAME";
        /// <summary>
        /// Joined to the XmlDataFolder app setting under the application base directory.
        /// GetConfigurationDocument and SaveInfraTypesDocument each build this same path on their
        /// own.
        /// </summary>
        private const string STR_InfrastructureTypesFile = @"MaintenanceConfig.xml";
        private readonly ModuleConfig _config;
        private readonly ZenvivelMgHelper _helper;
        private readonly List<MgResourceIdentifier> _layersResId;
        private readonly string _maintenancePath;
        private readonly MgLayer _parentLayer;
        private readonly MgResourceIdentifier _sdfResId;
        /// <summary>
        /// Column on the parent layer that CreateNew filters on to find the parent feature. It
        /// falls back to UID when the caller passes null or an empty string.
        /// </summary>
        private readonly string _uidKey;
        /// <summary>
        /// Maps an infrastructure type key, the part used in layer names such as Maint_Water, to
        /// its display alias, which is used for legend labels and layer filters.
        /// </summary>
        private Dictionary<string, string> _infraTypes = new Dictionary<string, string>();
        bool _moduleAllowed = false;

        #endregion

        #region Public Constructors

        public ZenvivelMaintenanceHelper(ZenvivelMgHelper helper, MgLayer parentLayer, string uidKey)
        {
            this.ModuleAllowed = true;
            // Must run before the layer loop below, because it decides which types get a layer. It
            // does not touch _helper, so it can run before the helper is stored.
            InitDefaultInfraTypes();
            this._helper = helper;
            this._config = new LayoutModulesConfiguration(helper.Layout).GetModuleConfig("Maintenance");
            this._uidKey = string.IsNullOrEmpty(uidKey) ? "UID" : uidKey;
            this._parentLayer = parentLayer;
            var mapPath = this._helper.Map.MapDefinition.Path;
            if (mapPath.LastIndexOf(@"/Maps") < 0)
            {
                this.ModuleAllowed = false;
                return;
            }
            this._maintenancePath = mapPath.Substring(0, mapPath.IndexOf(@"/Maps"));
            this._sdfResId = new MgResourceIdentifier(string.Format("Library://{0}/Maintenance/Data/Maintenance.FeatureSource", this._maintenancePath));
            this._layersResId = new List<MgResourceIdentifier>();
            // The feature source is created on first use only. An existing source is reused as it
            // is, so a schema change in CreateMaintenanceClass does not reach sources that already
            // exist.
            if (!this._helper.ResourceService.ResourceExists(this._sdfResId))
                CreateSdf(this._sdfResId);

            // Each type gets a layer, for example the key Water gives Maint_Water.LayerDefinition
            // filtered on InfrastructureType='<alias>'. The filter compares against the alias, not
            // the key, so a row appears on a layer only when its InfrastructureType holds that
            // alias text. Existing layer definitions are not rewritten.
            foreach (var infraType in _infraTypes)
            {
                MgResourceIdentifier lrId = new MgResourceIdentifier(string.Format("Library://{0}/Maintenance/Layers/Maint_{1}.LayerDefinition", _maintenancePath, infraType.Key));
                this._layersResId.Add(lrId);
                if (!this._helper.ResourceService.ResourceExists(lrId))
                    CreateLayer(lrId, string.Format("InfrastructureType='{0}'", infraType.Value));
            }
            // Runs before the none entry is added, so no layer is looked up or created for it.
            AttachLayers();
            // Placeholder choice for selection lists, which CreateNew rejects by its alias. If the
            // configuration file already defines a key named none, Add throws ArgumentException.
            _infraTypes.Add("none", "בחר מרשימה");
        }

        #endregion

        #region Public Props


        /// <summary>
        /// Returns the live dictionary, not a copy. A caller's edits therefore change the aliases
        /// used by later lookups. After a full construction it also holds the none placeholder.
        /// </summary>
        public Dictionary<string, string> InfrastructureTypes
        {
            get { return _infraTypes; }
        }

        /// <summary>
        /// Set true at the start of construction, false when the map path has no /Maps, and true
        /// again by AttachLayers.
        /// </summary>
        public bool ModuleAllowed
        {
            get => _moduleAllowed;
            set => _moduleAllowed = value;
        }

        /// <summary>
        /// Set to true by AttachLayers and UpdateMap whenever they add a layer. This class never
        /// resets it.
        /// </summary>
        public bool NewLayerAttached { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Добавляем слои в карту
        /// </summary>
        private void AttachLayers()
        {
            MgLayerCollection collection = this._helper.Map.GetLayers();
            // Iterating backwards while inserting each layer at index 0 keeps list order at the
            // top of the map. For the list A, B, C it inserts C, then B above C, then A above B,
            // giving A, B, C.
            for (int i = this._layersResId.Count - 1; i >= 0; i--)
            {
                if (!collection.Contains(this._layersResId[i].Name))
                {
                    // The layer name Maint_Water split on '_' gives Water, whose alias becomes the
                    // legend label. For a key that itself contains an underscore, only the segment
                    // before that underscore is looked up.
                    string alias = _infraTypes[this._layersResId[i].GetName().Split('_')[1]];
                    MgLayer lr = new MgLayer(this._layersResId[i], this._helper.ResourceService);
                    lr.SetName(this._layersResId[i].Name);
                    lr.SetLegendLabel(alias);
                    // In the runtime map these layers are hidden from the legend and cannot be
                    // selected. The entries that UpdateMap writes to the stored definition show in
                    // the legend.
                    lr.SetDisplayInLegend(false);
                    lr.SetSelectable(false);
                    this._helper.Map.GetLayers().Insert(0, lr);
                    // The map is saved after each insertion, so layers added before a later
                    // failure stay in the session map.
                    this._helper.Map.Save(this._helper.ResourceService);
                    this.NewLayerAttached = true;
                }
            }
            // UpdateMap then writes the same layers into the stored map definition, so maps opened
            // later from it contain them too. It runs even when no layer was attached here.
            this.ModuleAllowed = true;
            UpdateMap();
        }

        /// <summary>
        /// Создание класса для заполнения порядка атрибутов на форме свойств
        /// </summary>
        /// <returns>описание класса</returns>
        private static MgClassDefinition CreateFieldsOrderClass()
        {
            // The ID property is the identity. ORDER_ID, FEAT_CLASS_NAME and PROPERTY_NAME (the
            // text columns hold up to 25 characters) store one row per displayed attribute, as
            // written by SetOrder.
            MgClassDefinition classDef = new MgClassDefinition() { Name = __className };
            var props = classDef.GetProperties();
            var idProp = ZenvivelSdfHelper.CreateIdProperty(__fnId);
            props.Add(idProp);
            classDef.GetIdentityProperties().Add(idProp);
            props.Add(ZenvivelSdfHelper.CreateIntProperty(__fnOrderId));
            props.Add(ZenvivelSdfHelper.CreateTextProperty(__fnFeatureClass, 25));
            props.Add(ZenvivelSdfHelper.CreateTextProperty(__fnPropertyName, 25));

            return classDef;
        }

        /// <summary>
        /// Создание и добавление в ресурсный сервис нового слоя
        /// </summary>
        /// <param name="layerResId"></param>
        /// <param name="filter"></param>
        private void CreateLayer(MgResourceIdentifier layerResId, string filter)
        {
            // Text is appended to the first ResourceId and the first Filter element of the
            // template. Those elements need to be present and empty: a missing one yields null and
            // AppendChild throws, and existing text would be joined to the new value.
            XmlDocument templateDoc = new XmlDocument() { PreserveWhitespace = true };
            var mTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"templates/Maintenance.xml");
            templateDoc.Load(mTemplate);
            XmlNode resourceIdNode = templateDoc.GetElementsByTagName(@"ResourceId")[0];
            XmlText resIdText = templateDoc.CreateTextNode(this._sdfResId.ToString());
            resourceIdNode.AppendChild(resIdText);
            XmlNode filterNode = templateDoc.GetElementsByTagName(@"Filter")[0];
            XmlText filterText = templateDoc.CreateTextNode(filter);
            filterNode.AppendChild(filterText);
            ResourceHelper.SetResourceFromXml(this._helper, layerResId, templateDoc);
        }
        /// <summary>
        /// Создание класса работ обслуживания или класса лога работ
        /// db structure info:
        /// FEATURESOURCE - resourceId источника данных родительского объекта
        /// UID - идентификатор родительского объекта
        /// ITEMID - (только лог) FeatId записи обслуживания
        /// INFRASTRUCTURETYPE - тип инфраструктуры
        /// OPERATIONTYPE - тип работы
        /// OPERATIONDESCRIPTION - описание работы
        /// STATUS - состояние работы
        /// DTSTART - дата начала
        /// DTDUE - срок
        /// DTEND - фактическое завершение
        /// DTUPDATE - дата модификации
        /// CONTRACTOR - подрядчик
        /// INSPECTOR - инспектор
        /// WORKCOST - стоимость
        /// ORDERNUM - порядковый номер работы в пакете
        /// NOTE - комментарий
        /// {GEOMETRY} - геометрия, к которой привязан пакет
        /// </summary>
        /// <returns>описание класса</returns>
        private static MgClassDefinition CreateMaintenanceClass(bool isLog)
        {
            // Both variants share the work fields. The maintenance class adds FeatureSource and
            // UID to point at the parent feature, plus the geometry property Main. The log class
            // instead adds ItemId, which DeleteFeature matches against a maintenance row's FeatId.
            MgClassDefinition classDef = new MgClassDefinition() { Name = isLog ? @"MaintenanceLog" : "Maintenance" };
            var props = classDef.GetProperties();
            var idProp = ZenvivelSdfHelper.CreateIdProperty();
            props.Add(idProp);
            classDef.GetIdentityProperties().Add(idProp);
            if (isLog)
                props.Add(ZenvivelSdfHelper.CreateIntProperty("ItemId"));
            else
            {
                props.Add(ZenvivelSdfHelper.CreateTextProperty("FeatureSource", 255));
                props.Add(ZenvivelSdfHelper.CreateIntProperty("UID"));
            }
            props.Add(ZenvivelSdfHelper.CreateTextProperty("InfrastructureType", 50));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("OperationType", 50));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("OperationDescription", 255));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("Status", 50));
            props.Add(ZenvivelSdfHelper.CreateDateTimeProperty("dtStart"));
            props.Add(ZenvivelSdfHelper.CreateDateTimeProperty("dtDue"));
            props.Add(ZenvivelSdfHelper.CreateDateTimeProperty("dtEnd"));
            props.Add(ZenvivelSdfHelper.CreateDateTimeProperty("dtUpdate"));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("Contractor", 50));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("Inspector", 50));
            props.Add(ZenvivelSdfHelper.CreateIntProperty("WorkCost"));
            props.Add(ZenvivelSdfHelper.CreateIntProperty("OrderNum"));
            props.Add(ZenvivelSdfHelper.CreateTextProperty("Note", 255));
            if (!isLog)
            {
                props.Add(ZenvivelSdfHelper.CreateGeometricProperty("Main"));
                classDef.DefaultGeometryPropertyName = "Geometry";
            }
            return classDef;
        }

        /// <summary>
        /// Создание группы слоёв обслуживания в схеме карты.
        /// </summary>
        /// <param name="doc">Документ схемы</param>
        /// <param name="infrastructureGroupName"></param>
        /// <returns></returns>
        private static XmlNode CreateMaintenanceGroup(XmlDocument doc, string infrastructureGroupName)
        {
            // Builds a group named Maintenance that is hidden and collapsed by default and nested
            // under the infrastructure group through its Group child. It is inserted right after
            // that group's node. Its legend label is the same text UpdateMap searches for to find
            // an existing group.
            var maintenanceGroup = doc.CreateElement(@"MapLayerGroup");
            maintenanceGroup.AppendChild(CreateNode(doc, @"Name", @"Maintenance"));
            maintenanceGroup.AppendChild(CreateNode(doc, @"Visible", @"false"));
            maintenanceGroup.AppendChild(CreateNode(doc, @"ShowInLegend", @"true"));
            maintenanceGroup.AppendChild(CreateNode(doc, @"ExpandInLegend", @"false"));
            maintenanceGroup.AppendChild(CreateNode(doc, @"LegendLabel", @"תחזוקה"));
            maintenanceGroup.AppendChild(CreateNode(doc, @"Group", infrastructureGroupName));
            doc.SelectSingleNode(@"MapDefinition").InsertAfter(maintenanceGroup, doc.SelectSingleNode(string.Format(@"MapDefinition/MapLayerGroup[Name = ""{0}""]", infrastructureGroupName)));
            return maintenanceGroup;
        }

        /// <summary>
        /// Создание описания вида инфраструктуры в схеме карты
        /// </summary>
        /// <param name="doc">Документ схемы</param>
        /// <param name="resId">Ид ресурса</param>
        /// <param name="name">Имя вида инфраструктуры</param>
        /// <param name="legendLabel">Надпись в легенде</param>
        /// <param name="groupName"></param>
        private void CreateMaintenanceLayerNode(XmlDocument doc, string resId, string name, string legendLabel, string groupName)
        {
            // The flag key comes from the layer name: Maint_Water gives ShowMaintForWater. The
            // value is cast to bool, so it has to hold a boolean. When the flag is false, no node
            // is added and the layer exists only in runtime maps that AttachLayers touched.
            if ((bool)_config[@"ShowMaintFor" + name.Replace(@"Maint_", string.Empty)].Value)
            {
                var layerNode = doc.CreateElement(@"MapLayer");
                layerNode.AppendChild(CreateNode(doc, @"Name", name));
                layerNode.AppendChild(CreateNode(doc, @"ResourceId", resId));
                layerNode.AppendChild(CreateNode(doc, @"Selectable", @"false"));
                layerNode.AppendChild(CreateNode(doc, @"ShowInLegend", @"true"));
                layerNode.AppendChild(CreateNode(doc, @"LegendLabel", legendLabel));
                layerNode.AppendChild(CreateNode(doc, @"ExpandInLegend", @"false"));
                layerNode.AppendChild(CreateNode(doc, @"Visible", @"true"));
                layerNode.AppendChild(CreateNode(doc, @"Group", groupName));
                // Inserting before the first MapLayer node puts the new layer first in the
                // definition. UpdateMap's backward loop keeps list order this way.
                doc.SelectSingleNode("MapDefinition").InsertBefore(layerNode, doc.SelectSingleNode("MapDefinition/MapLayer"));
            }
        }

        /// <summary>
        /// создаёт заготовку маст раздела и привязывает её к родительскому объекту
        /// </summary>
        /// <param name="uid"></param>
        public void CreateNew(int uid)
        {
            // Uses the type saved for the parent layer's feature source. When none is saved, this
            // passes an empty string and the overload returns without inserting anything.
            CreateNew(uid, GetInfrastuctureType(_parentLayer.FeatureSourceId));
        }

        public void CreateNew(int uid, string infrastructureType)
        {
            // Rejects an empty type and the placeholder alias stored under the key none.
            if (string.IsNullOrEmpty(infrastructureType) || infrastructureType == "בחר מרשימה") return;
            // The type mapping is saved before the parent feature is read, so it persists even
            // when no row ends up inserted.
            SetInfrastructureType(_parentLayer.FeatureSourceId, infrastructureType);
            MgGeometryProperty geomProp = null;
            var resIdentifier = new MgResourceIdentifier(this._parentLayer.FeatureSourceId);
            var featQueryOpts = new MgFeatureQueryOptions();
            // With the default key and uid 42, the filter is UID=42.
            featQueryOpts.SetFilter(string.Format(@"{0}={1}", _uidKey, uid));
            var featReader = this._helper.FeatureService.SelectFeatures(resIdentifier, this._parentLayer.FeatureClassName, featQueryOpts);
            // FeatureClassName must have the form Schema:Class, which the split turns into schema
            // and class names. A name without a colon makes index 1 throw.
            var clsDef = this._helper.FeatureService.GetClassDefinition(resIdentifier, this._parentLayer.FeatureClassName.Split(':')[0], this._parentLayer.FeatureClassName.Split(':')[1]);
            if (clsDef != null)
            {
                var gcName = clsDef.DefaultGeometryPropertyName;
                // Only the first matching feature is read; any further matches are ignored.
                if (featReader.ReadNext())
                {
                    var propDef = featReader.GetGeometry(gcName);
                    if (propDef != null)
                        geomProp = new MgGeometryProperty(gcName, propDef);
                }
            }
            featReader.Close();
            featReader.Dispose();
            // If no feature matched, the class definition was null, or the geometry was null,
            // nothing is inserted and no error is raised.
            if (geomProp != null)
            {
                // One MgDateTime instance fills the start, due and update dates. dtEnd,
                // Contractor, Inspector, WorkCost, OrderNum and Note are left unset.
                var dt = new MgDateTime();
                MgPropertyCollection properties = new MgPropertyCollection
                                                      {
                                                          geomProp,
                                                          new MgInt32Property("UID", uid),
                                                          new MgStringProperty("InfrastructureType", infrastructureType),
                                                          new MgStringProperty("OperationType", @"לא מוגדר"),
                                                          new MgStringProperty("Status", @"פתוח"),                                                          
                                                          new MgStringProperty("FeatureSource", this._parentLayer.FeatureSourceId),
                                                          new MgDateTimeProperty("dtStart", dt),
                                                          new MgDateTimeProperty("dtDue", dt),
                                                          new MgDateTimeProperty("dtUpdate", dt)
                                                      };
                // Inserts into the Maintenance class of the maintenance SDF, not into the parent's
                // source. The false argument runs the update without a transaction.
                MgInsertFeatures command = new MgInsertFeatures(@"Maintenance", properties);
                MgFeatureCommandCollection commandCollection = new MgFeatureCommandCollection { command };
                this._helper.FeatureService.UpdateFeatures(this._sdfResId, commandCollection, false);
            }
        }

        /// <summary>
        /// Создание ноды
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name">Имя ноды</param>
        /// <param name="innerText">Содержимое ноды</param>
        /// <returns></returns>
        private static XmlNode CreateNode(XmlDocument doc, string name, string innerText)
        {
            var node = doc.CreateElement(name);
            // Setting InnerText stores the value as text, so markup characters in it are escaped
            // rather than parsed.
            node.InnerText = innerText;
            return node;
        }

        /// <summary>
        /// Создание описания свойства для формирования порядка сортировки
        /// </summary>
        /// <param name="propertyName">Имя свойства</param>
        /// <param name="orderNum">Порядок сортировки</param>
        /// <returns></returns>
        private static MgPropertyCollection CreateOrderEntry(string propertyName, int orderNum)
        {
            // Builds one FIELDS_ORDER row: the sort position, the owning class fixed to
            // Maintenance, and the property name.
            var propertyCollection = new MgPropertyCollection();
            propertyCollection.Add(new MgInt32Property(__fnOrderId, orderNum));
            propertyCollection.Add(new MgStringProperty(__fnFeatureClass, @"Maintenance"));
            propertyCollection.Add(new MgStringProperty(__fnPropertyName, propertyName));
            return propertyCollection;
        }

        /// <summary>
        /// Создание изанчального хранилища по описанию свойств
        /// </summary>
        /// <param name="sdfResId">resourceId создаваемого хранилища</param>
        /// <remarks>
        /// Листинг структуры
        /// <![CDATA[
        /// <xs:complexType name="SchemaType">
        ///   <xs:sequence>
        ///     <xs:element name="Name" type="xs:string" minOccurs="0"/>
        ///     <xs:element name="Description" type="xs:string" minOccurs="0"/>
        ///     <xs:element name="Filter" type="xs:string" minOccurs="0"/>
        ///     <xs:element name="Class" type="ClassType" minOccurs="0" maxOccurs="unbounded" />
        ///   </xs:sequence>
        /// </xs:complexType>
        /// ]]>
        /// Листинг класса
        /// <![CDATA[
        /// 	<xs:complexType name="ClassType">
        ///     <xs:sequence>
        ///       <xs:group ref="ClassGroup" minOccurs="0" maxOccurs="unbounded"/>
        ///     </xs:sequence>
        ///     <xs:attribute name="name" type="PropertyType" use="required" />
        ///   </xs:complexType>
        /// ]]>
        /// Листинг свойств
        /// <![CDATA[
        /// 	<xs:complexType name="PropertyType">
        ///     <xs:sequence>
        ///       <xs:element name="Name" type="xs:string" minOccurs="1" maxOccurs="1"/>
        ///       <xs:element name="DataType" type="PropertyDefinitionType" minOccurs="1" maxOccurs="1"/>
        ///       <xs:element name="Length" type="xs:int" minOccurs="0" maxOccurs="1" />
        ///       <xs:element name="NumericPrecision" type="NumericPrecisionType" minOccurs="0" maxOccurs="1" />
        ///       <xs:element name="NumericScale" type="NumericScaleType" minOccurs="0" maxOccurs="1" />
        ///       <xs:element name="RuntimeType" type="xs:boolean" minOccurs="0" maxOccurs="1" default="false" />
        ///       <xs:element name="IsReadOnly" type="xs:boolean" minOccurs="0" maxOccurs="1" default="false" />
        ///       <xs:element name="IsNullable" type="xs:boolean" minOccurs="0" maxOccurs="1" default="true" />
        ///       <xs:element name="HasDefault" type="xs:boolean" minOccurs="0" maxOccurs="1" default="false" />
        ///       <xs:element name="DefaultValue" type="xs:string" minOccurs="0" maxOccurs="1" />
        ///       <xs:element name="Description" type="xs:string" minOccurs="0" maxOccurs="1" />
        ///     </xs:sequence>
        ///   </xs:complexType>
        /// ]]>
        /// </remarks>
        private void CreateSdf(MgResourceIdentifier sdfResId)
        {
            //Задаём базовые параметры схемы и данных
            MgFeatureSchema schema = new MgFeatureSchema(@"Maintenance", string.Empty);
            // The spatial context Main uses the map's coordinate system, so stored geometries
            // share the map's SRS.
            MgCreateSdfParams param = new MgCreateSdfParams(@"Main", this._helper.Map.MapSRS, schema);
            //Создаём класс опреации  обслуживания
            schema.GetClasses().Add(CreateMaintenanceClass(false));
            //Создаём класс лога
            schema.GetClasses().Add(CreateMaintenanceClass(true));
            //Создаём класс информации для порядка отображения
            schema.GetClasses().Add(CreateFieldsOrderClass());
            //Создаём хранилище данных
            this._helper.FeatureService.CreateFeatureSource(sdfResId, param);
            // SetOrder writes to _sdfResId, not to this method's argument. It seeds the new source
            // only because the constructor passes that same identifier, and it must run after
            // CreateFeatureSource.
            SetOrder();
        }

        /// <summary>
        /// Удаление маст раздела
        /// </summary>
        /// <param name="featId">Ид маст раздела</param>
        /// <remarks>При удалении маст раздела, информация о его операциях так же удаляется</remarks>
        public void DeleteFeature(int featId)
        {
            // FeatId is the identity matched for the maintenance row. Log rows whose ItemId equals
            // the same id are deleted in the same batch, which runs without a transaction.
            var deleteCommand = new MgDeleteFeatures("Maintenance", string.Format(@"FeatId={0}", featId));
            var deleteLogCommand = new MgDeleteFeatures("MaintenanceLog", string.Format(@"ItemId={0}", featId));
            MgFeatureCommandCollection commandCollection = new MgFeatureCommandCollection();
            commandCollection.Add(deleteCommand);
            commandCollection.Add(deleteLogCommand);
            this._helper.FeatureService.UpdateFeatures(this._sdfResId, commandCollection, false);
        }

        /// <summary>
        /// Возвращает xmlDocument с конфигурацией
        /// </summary>
        /// <returns></returns>
        private static XmlDocument GetConfigurationDocument()
        {
            var doc = new XmlDocument();
            string xmlDataFolder = System.Configuration.ConfigurationManager.AppSettings["XmlDataFolder"];
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlDataFolder);
            string configPath = Path.Combine(dataFolder, STR_InfrastructureTypesFile);
            // When the file is missing, an in-memory skeleton with empty InfrastructureTypes and
            // Infrastructures elements is returned and not saved. InitDefaultInfraTypes and
            // SetInfrastructureType save it when they change it.
            if (!File.Exists(configPath))
            {
                var xmlCfgElement = doc.CreateElement(@"Configuration");
                var xmlInfrastructuresElement = doc.CreateElement(@"Infrastructures");
                var xmlInfraTypesElement = doc.CreateElement(@"InfrastructureTypes");
                xmlCfgElement.AppendChild(xmlInfraTypesElement);
                xmlCfgElement.AppendChild(xmlInfrastructuresElement);
                doc.AppendChild(xmlCfgElement);
                return doc;
            }


            doc.Load(configPath);
            return doc;
        }

        /// <summary>
        /// возвращает тим инфраструктуры указанного слоя
        /// </summary>
        /// <param name="resId"></param>
        /// <returns></returns>
        public string GetInfrastuctureType(string resId)
        {
            // Returns an empty string when the file or the matching entry is missing. A matching
            // entry without a type attribute throws NullReferenceException.
            string result = String.Empty;
            var doc = GetConfigurationDocument();
            var nodeInfra =
                doc.SelectSingleNode(string.Format(@"Configuration/Infrastructures/Infrastructure[@resId=""{0}""]", resId));
            if (nodeInfra != null)
                result = nodeInfra.Attributes[@"type"].InnerText;
            return result;
        }

        /// <summary>
        /// Информация о типах инфраструктуры по-умолчанию
        /// </summary>
        private void InitDefaultInfraTypes()
        {
            // Built-in defaults. They are replaced when the configuration file lists any
            // InfrastructureType; otherwise they are written into the file.
            _infraTypes.Add(@"Water", @"מים");
            _infraTypes.Add(@"Sewage", @"ביוב");
            _infraTypes.Add(@"Drainage", @"ניקוז");
            _infraTypes.Add(@"Lighting", @"תאורה");
            _infraTypes.Add(@"Elec", @"חשמל");
            _infraTypes.Add(@"Comm", @"תקשורת");
            _infraTypes.Add(@"Other", @"אחר");

            var doc = GetConfigurationDocument();
            var xmlNodeList = doc.SelectNodes("Configuration/InfrastructureTypes/InfrastructureType");
            if (xmlNodeList != null && xmlNodeList.Count > 0)
            {
                // A new dictionary means the defaults are dropped, not merged. A duplicate Name
                // throws ArgumentException, and a node without Name or Alias throws
                // NullReferenceException.
                _infraTypes = new Dictionary<string, string>();
                foreach (XmlNode node in xmlNodeList)
                {
                    _infraTypes.Add(node.Attributes["Name"].InnerText, node.Attributes["Alias"].InnerText);
                }
            }
            else
            {
                // Writes the defaults under InfrastructureTypes so the saved file lists them for
                // later editing.
                XmlNode xmlInfraTypesElement = doc.SelectSingleNode("Configuration/InfrastructureTypes");
                foreach (var infrastructureType in _infraTypes)
                {
                    var xmlInfraTypeElement = doc.CreateElement("InfrastructureType");
                    var xmlIfraTypeNameAttr = doc.CreateAttribute("Name");
                    xmlIfraTypeNameAttr.InnerText = infrastructureType.Key;
                    var xmlIfraTypeAliasAttr = doc.CreateAttribute("Alias");
                    xmlIfraTypeAliasAttr.InnerText = infrastructureType.Value;
                    xmlInfraTypeElement.Attributes.Append(xmlIfraTypeNameAttr);
                    xmlInfraTypeElement.Attributes.Append(xmlIfraTypeAliasAttr);
                    xmlInfraTypesElement.AppendChild(xmlInfraTypeElement);
                }
            }
            // Saves on every construction, creating the file when it was missing. The data folder
            // itself must already exist, or Save throws DirectoryNotFoundException.
            SaveInfraTypesDocument(doc);
        }

        

        /// <summary>
        /// Сохранение документа конфигурации инфраструктуры
        /// </summary>
        /// <param name="doc"></param>
        private static void SaveInfraTypesDocument(XmlDocument doc)
        {
            string xmlDataFolder = System.Configuration.ConfigurationManager.AppSettings["XmlDataFolder"];
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xmlDataFolder);
            string configPath = Path.Combine(dataFolder, STR_InfrastructureTypesFile);
            // Overwrites the file at the same path GetConfigurationDocument reads from.
            doc.Save(configPath);
        }

        /// <summary>
        /// задаём тип инфраструктуры
        /// </summary>
        /// <param name="resId"></param>
        /// <param name="infraType"></param>
        private static void SetInfrastructureType(string resId, string infraType)
        {
            XmlDocument doc = GetConfigurationDocument();
            // Updates the type of an existing entry for this resource, or appends a new
            // Infrastructure entry, then saves the whole document.
            var nodeInfra = doc.SelectSingleNode(string.Format(@"Configuration/Infrastructures/Infrastructure[@resId=""{0}""]", resId));
            if (nodeInfra != null)
            {
                nodeInfra.Attributes[@"type"].InnerText = infraType;
            }
            else
            {
                nodeInfra = doc.CreateElement(@"Infrastructure");
                var nodeAttr = doc.CreateAttribute(@"resId");
                nodeAttr.InnerText = resId;
                nodeInfra.Attributes.Append(nodeAttr);
                nodeAttr = doc.CreateAttribute(@"type");
                nodeAttr.InnerText = infraType;
                nodeInfra.Attributes.Append(nodeAttr);
                doc.SelectSingleNode(@"Configuration/Infrastructures").AppendChild(nodeInfra);
            }
            SaveInfraTypesDocument(doc);
        }

        /// <summary>
        /// Задание порядка отображения атрибутов
        /// </summary>
        private void SetOrder()
        {
            // FeatureSource and UID both get 0, ahead of every other field. The rest run 1 to 13:
            // InfrastructureType 1, Note 13.
            int ordId = 1;
            // All fifteen rows are inserted as one batch.
            var sdfProper = new MgBatchPropertyCollection
                                {
                                    CreateOrderEntry("FeatureSource", 0),
                                    CreateOrderEntry("UID", 0),
                                    CreateOrderEntry("InfrastructureType", ordId++),
                                    CreateOrderEntry("OperationType", ordId++),
                                    CreateOrderEntry("OperationDescription", ordId++),
                                    CreateOrderEntry("Status", ordId++),
                                    CreateOrderEntry("Contractor", ordId++),
                                    CreateOrderEntry("Inspector", ordId++),
                                    CreateOrderEntry("OrderNum", ordId++),
                                    CreateOrderEntry("dtStart", ordId++),
                                    CreateOrderEntry("dtDue", ordId++),
                                    CreateOrderEntry("dtEnd", ordId++),
                                    CreateOrderEntry("dtUpdate", ordId++),
                                    CreateOrderEntry("WorkCost", ordId++),
                                    CreateOrderEntry("Note", ordId)
                                };
            // The class is addressed as Maintenance:FIELDS_ORDER, the schema and class created in
            // CreateSdf.
            var insCommand = new MgInsertFeatures(string.Format(@"{0}:{1}", @"Maintenance", __className), sdfProper);
            MgFeatureCommandCollection commandColl = new MgFeatureCommandCollection { insCommand };
            this._helper.FeatureService.UpdateFeatures(this._sdfResId, commandColl, false);
        }

        /// <summary>
        /// Обновление основной карты для применения изменений
        /// </summary>
        private void UpdateMap()
        {
            // Edits the stored MapDefinition XML. When no group carries the fixed infrastructure
            // legend label, nothing is changed or saved.
            var mdDoc = ResourceHelper.GetResourceXml(this._helper, this._helper.Map.MapDefinition);
            var infrastructureGroup = mdDoc.SelectSingleNode(@"MapDefinition/MapLayerGroup[LegendLabel=""תשתיות""]");
            if (infrastructureGroup != null)
            {
                var infrastructureGroupName = infrastructureGroup.SelectSingleNode(@"Name").InnerText;
                // An existing maintenance group found by its legend label is reused; otherwise a
                // new one is created under the infrastructure group.
                var maintenanceGroup = mdDoc.SelectSingleNode(@"MapDefinition/MapLayerGroup[LegendLabel=""תחזוקה""]") ?? CreateMaintenanceGroup(mdDoc, infrastructureGroupName);
                var grName = maintenanceGroup.SelectSingleNode(@"Name").InnerText;
                for (int i = _layersResId.Count - 1; i >= 0; i--)
                {
                    // Layers the definition already names are skipped, so repeated construction
                    // does not duplicate them.
                    if (mdDoc.SelectSingleNode(string.Format(@"MapDefinition/MapLayer[Name = ""{0}""]", _layersResId[i].Name)) == null)
                    {
                        string alias = _infraTypes[_layersResId[i].GetName().Split('_')[1]];
                        string resId = _layersResId[i].ToString();
                        string name = _layersResId[i].Name;
                        CreateMaintenanceLayerNode(mdDoc, resId, name, alias, grName);
                        // This is set even when CreateMaintenanceLayerNode added nothing because
                        // the type's config flag was false.
                        this.NewLayerAttached = true;
                    }
                }
                // The definition is written back even when no node was added.
                ResourceHelper.SetResourceFromXml(this._helper, this._helper.Map.MapDefinition, mdDoc);
            }
        }
        #endregion
    }
}
