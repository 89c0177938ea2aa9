ALTER DATABASE CHARACTER SET utf8mb4;


CREATE TABLE `ncms_backups` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `StorageKey` varchar(512) CHARACTER SET utf8mb4 NOT NULL,
    `FileName` varchar(255) CHARACTER SET utf8mb4 NOT NULL,
    `ContentType` varchar(255) CHARACTER SET utf8mb4 NOT NULL,
    `Kind` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    `ProviderName` varchar(255) CHARACTER SET utf8mb4 NULL,
    `CreatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_ncms_backups` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_image_presets` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Order` int NOT NULL,
    `ResizeMode` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    `Format` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    `BackgroundColor` varchar(32) CHARACTER SET utf8mb4 NULL,
    `SrcSetWidths` varchar(512) CHARACTER SET utf8mb4 NULL,
    `Active` tinyint(1) NOT NULL DEFAULT TRUE,
    `SrcSetEnabled` tinyint(1) NOT NULL DEFAULT FALSE,
    CONSTRAINT `PK_ncms_image_presets` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_module_states` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `ModuleId` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Version` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    `InstalledAt` datetime(6) NOT NULL,
    `UpdatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_ncms_module_states` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_roles` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_roles` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_setting_groups` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_setting_groups` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_tag_dictionaries` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `NormalizedAlias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_tag_dictionaries` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_users` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Email` varchar(320) CHARACTER SET utf8mb4 NOT NULL,
    `NormalizedEmail` varchar(320) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `PasswordHash` varchar(1024) CHARACTER SET utf8mb4 NOT NULL,
    `PasswordChangeRequired` tinyint(1) NOT NULL DEFAULT FALSE,
    `AccessFailedCount` int NOT NULL DEFAULT 0,
    CONSTRAINT `PK_ncms_users` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_views` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Path` varchar(512) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_views` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_settings` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `GroupId` bigint NOT NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Type` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    `ValueJson` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ncms_settings` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_settings_ncms_setting_groups_GroupId` FOREIGN KEY (`GroupId`) REFERENCES `ncms_setting_groups` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_tags` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `DictionaryId` bigint NOT NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `NormalizedAlias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_tags` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_tags_ncms_tag_dictionaries_DictionaryId` FOREIGN KEY (`DictionaryId`) REFERENCES `ncms_tag_dictionaries` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_user_roles` (
    `UserId` bigint NOT NULL,
    `RoleId` bigint NOT NULL,
    CONSTRAINT `PK_ncms_user_roles` PRIMARY KEY (`UserId`, `RoleId`),
    CONSTRAINT `FK_ncms_user_roles_ncms_roles_RoleId` FOREIGN KEY (`RoleId`) REFERENCES `ncms_roles` (`Id`) ON DELETE RESTRICT,
    CONSTRAINT `FK_ncms_user_roles_ncms_users_UserId` FOREIGN KEY (`UserId`) REFERENCES `ncms_users` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_user_setting_group_permissions` (
    `UserId` bigint NOT NULL,
    `SettingGroupId` bigint NOT NULL,
    CONSTRAINT `PK_ncms_user_setting_group_permissions` PRIMARY KEY (`UserId`, `SettingGroupId`),
    CONSTRAINT `FK_ncms_user_setting_group_permissions_ncms_setting_groups_Sett~` FOREIGN KEY (`SettingGroupId`) REFERENCES `ncms_setting_groups` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_user_setting_group_permissions_ncms_users_UserId` FOREIGN KEY (`UserId`) REFERENCES `ncms_users` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_user_tag_dictionary_permissions` (
    `UserId` bigint NOT NULL,
    `TagDictionaryId` bigint NOT NULL,
    CONSTRAINT `PK_ncms_user_tag_dictionary_permissions` PRIMARY KEY (`UserId`, `TagDictionaryId`),
    CONSTRAINT `FK_ncms_user_tag_dictionary_permissions_ncms_tag_dictionaries_T~` FOREIGN KEY (`TagDictionaryId`) REFERENCES `ncms_tag_dictionaries` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_user_tag_dictionary_permissions_ncms_users_UserId` FOREIGN KEY (`UserId`) REFERENCES `ncms_users` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_templates` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `SeoEnabled` tinyint(1) NOT NULL DEFAULT FALSE,
    `PublicationSchedulingEnabled` tinyint(1) NOT NULL DEFAULT FALSE,
    `ViewId` bigint NULL,
    CONSTRAINT `PK_ncms_templates` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_templates_ncms_views_ViewId` FOREIGN KEY (`ViewId`) REFERENCES `ncms_views` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_template_sections` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `TemplateId` bigint NOT NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_template_sections` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_template_sections_ncms_templates_TemplateId` FOREIGN KEY (`TemplateId`) REFERENCES `ncms_templates` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_template_fields` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `TemplateId` bigint NOT NULL,
    `SectionId` bigint NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Type` varchar(64) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_template_fields` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_template_fields_ncms_template_sections_SectionId` FOREIGN KEY (`SectionId`) REFERENCES `ncms_template_sections` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_ncms_template_fields_ncms_templates_TemplateId` FOREIGN KEY (`TemplateId`) REFERENCES `ncms_templates` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_blocks` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Description` longtext CHARACTER SET utf8mb4 NULL,
    `DefaultParentContentId` bigint NULL,
    CONSTRAINT `PK_ncms_blocks` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_contents` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `BlockId` bigint NOT NULL,
    `TemplateId` bigint NOT NULL,
    `ParentId` bigint NULL,
    `Name` varchar(256) CHARACTER SET utf8mb4 NOT NULL,
    `Url` varchar(512) CHARACTER SET utf8mb4 NOT NULL,
    `NormalizedUrl` varchar(512) CHARACTER SET utf8mb4 NOT NULL,
    `IsHome` tinyint(1) NOT NULL DEFAULT FALSE,
    `AllowDelete` tinyint(1) NOT NULL DEFAULT TRUE,
    `IncludeInSitemap` tinyint(1) NOT NULL DEFAULT TRUE,
    `RedirectEnabled` tinyint(1) NOT NULL DEFAULT FALSE,
    `RedirectUrl` varchar(1024) CHARACTER SET utf8mb4 NULL,
    `RedirectStatusCode` int NOT NULL DEFAULT 302,
    `RedirectContentId` bigint NULL,
    `Active` tinyint(1) NOT NULL,
    `Order` int NOT NULL,
    `PublishAt` datetime(6) NULL,
    `CreatedAt` datetime(6) NOT NULL,
    `UpdatedAt` datetime(6) NOT NULL,
    CONSTRAINT `PK_ncms_contents` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_contents_ncms_blocks_BlockId` FOREIGN KEY (`BlockId`) REFERENCES `ncms_blocks` (`Id`) ON DELETE RESTRICT,
    CONSTRAINT `FK_ncms_contents_ncms_contents_ParentId` FOREIGN KEY (`ParentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE RESTRICT,
    CONSTRAINT `FK_ncms_contents_ncms_contents_RedirectContentId` FOREIGN KEY (`RedirectContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_ncms_contents_ncms_templates_TemplateId` FOREIGN KEY (`TemplateId`) REFERENCES `ncms_templates` (`Id`) ON DELETE RESTRICT
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_user_block_permissions` (
    `UserId` bigint NOT NULL,
    `BlockId` bigint NOT NULL,
    CONSTRAINT `PK_ncms_user_block_permissions` PRIMARY KEY (`UserId`, `BlockId`),
    CONSTRAINT `FK_ncms_user_block_permissions_ncms_blocks_BlockId` FOREIGN KEY (`BlockId`) REFERENCES `ncms_blocks` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_user_block_permissions_ncms_users_UserId` FOREIGN KEY (`UserId`) REFERENCES `ncms_users` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_content_attributes` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `ContentId` bigint NOT NULL,
    `TemplateFieldId` bigint NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `StringValue` longtext CHARACTER SET utf8mb4 NULL,
    `JsonValue` longtext CHARACTER SET utf8mb4 NULL,
    `IntegerValue` bigint NULL,
    `DecimalValue` decimal(18,6) NULL,
    `BooleanValue` tinyint(1) NULL,
    `DateValue` date NULL,
    `TimeValue` time(6) NULL,
    `DateTimeValue` datetime(6) NULL,
    `StringValueIndex` varchar(256) CHARACTER SET utf8mb4 NULL,
    `JsonValueIndex` varchar(256) CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ncms_content_attributes` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_content_attributes_ncms_contents_ContentId` FOREIGN KEY (`ContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_content_attributes_ncms_template_fields_TemplateFieldId` FOREIGN KEY (`TemplateFieldId`) REFERENCES `ncms_template_fields` (`Id`) ON DELETE SET NULL
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_content_context_settings` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `BlockId` bigint NOT NULL,
    `ParentContentId` bigint NULL,
    `UseIdSlug` tinyint(1) NOT NULL DEFAULT FALSE,
    CONSTRAINT `PK_ncms_content_context_settings` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_content_context_settings_ncms_blocks_BlockId` FOREIGN KEY (`BlockId`) REFERENCES `ncms_blocks` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_content_context_settings_ncms_contents_ParentContentId` FOREIGN KEY (`ParentContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_content_search_entries` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `ContentId` bigint NOT NULL,
    `Alias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    `Value` longtext CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_content_search_entries` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_content_search_entries_ncms_contents_ContentId` FOREIGN KEY (`ContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_content_template_rules` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `BlockId` bigint NOT NULL,
    `ParentContentId` bigint NULL,
    `TemplateId` bigint NOT NULL,
    `IsDefault` tinyint(1) NOT NULL,
    CONSTRAINT `PK_ncms_content_template_rules` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_content_template_rules_ncms_blocks_BlockId` FOREIGN KEY (`BlockId`) REFERENCES `ncms_blocks` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_content_template_rules_ncms_contents_ParentContentId` FOREIGN KEY (`ParentContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_content_template_rules_ncms_templates_TemplateId` FOREIGN KEY (`TemplateId`) REFERENCES `ncms_templates` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_content_tags` (
    `ContentAttributeId` bigint NOT NULL,
    `TagId` bigint NOT NULL,
    `ContentId` bigint NOT NULL,
    `FieldAlias` varchar(128) CHARACTER SET utf8mb4 NOT NULL,
    CONSTRAINT `PK_ncms_content_tags` PRIMARY KEY (`ContentAttributeId`, `TagId`),
    CONSTRAINT `FK_ncms_content_tags_ncms_content_attributes_ContentAttributeId` FOREIGN KEY (`ContentAttributeId`) REFERENCES `ncms_content_attributes` (`Id`) ON DELETE CASCADE,
    CONSTRAINT `FK_ncms_content_tags_ncms_tags_TagId` FOREIGN KEY (`TagId`) REFERENCES `ncms_tags` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE TABLE `ncms_media_assets` (
    `Id` bigint NOT NULL AUTO_INCREMENT,
    `ContentId` bigint NOT NULL,
    `ContentAttributeId` bigint NULL,
    `FileName` varchar(255) CHARACTER SET utf8mb4 NOT NULL,
    `ContentType` varchar(255) CHARACTER SET utf8mb4 NOT NULL,
    `StorageKey` varchar(512) CHARACTER SET utf8mb4 NOT NULL,
    `Url` varchar(1024) CHARACTER SET utf8mb4 NULL,
    `Alt` varchar(512) CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ncms_media_assets` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_ncms_media_assets_ncms_content_attributes_ContentAttributeId` FOREIGN KEY (`ContentAttributeId`) REFERENCES `ncms_content_attributes` (`Id`) ON DELETE SET NULL,
    CONSTRAINT `FK_ncms_media_assets_ncms_contents_ContentId` FOREIGN KEY (`ContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4;


CREATE INDEX `IX_ncms_backups_CreatedAt` ON `ncms_backups` (`CreatedAt`);


CREATE UNIQUE INDEX `IX_ncms_backups_StorageKey` ON `ncms_backups` (`StorageKey`);


CREATE UNIQUE INDEX `IX_ncms_blocks_Alias` ON `ncms_blocks` (`Alias`);


CREATE INDEX `IX_ncms_blocks_DefaultParentContentId` ON `ncms_blocks` (`DefaultParentContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_BooleanValue_ContentId` ON `ncms_content_attributes` (`Alias`, `BooleanValue`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_DateTimeValue_ContentId` ON `ncms_content_attributes` (`Alias`, `DateTimeValue`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_DateValue_ContentId` ON `ncms_content_attributes` (`Alias`, `DateValue`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_DecimalValue_ContentId` ON `ncms_content_attributes` (`Alias`, `DecimalValue`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_IntegerValue_ContentId` ON `ncms_content_attributes` (`Alias`, `IntegerValue`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_JsonValueIndex_ContentId` ON `ncms_content_attributes` (`Alias`, `JsonValueIndex`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_StringValueIndex_ContentId` ON `ncms_content_attributes` (`Alias`, `StringValueIndex`, `ContentId`);


CREATE INDEX `IX_ncms_content_attributes_Alias_TimeValue_ContentId` ON `ncms_content_attributes` (`Alias`, `TimeValue`, `ContentId`);


CREATE UNIQUE INDEX `IX_ncms_content_attributes_ContentId_Alias` ON `ncms_content_attributes` (`ContentId`, `Alias`);


CREATE INDEX `IX_ncms_content_attributes_TemplateFieldId` ON `ncms_content_attributes` (`TemplateFieldId`);


CREATE INDEX `IX_ncms_content_context_settings_BlockId_ParentContentId` ON `ncms_content_context_settings` (`BlockId`, `ParentContentId`);


CREATE INDEX `IX_ncms_content_context_settings_ParentContentId` ON `ncms_content_context_settings` (`ParentContentId`);


CREATE INDEX `IX_ncms_content_search_entries_Alias_ContentId` ON `ncms_content_search_entries` (`Alias`, `ContentId`);


CREATE INDEX `IX_ncms_content_search_entries_ContentId_Alias` ON `ncms_content_search_entries` (`ContentId`, `Alias`);


CREATE INDEX `IX_ncms_content_tags_ContentId_TagId` ON `ncms_content_tags` (`ContentId`, `TagId`);


CREATE INDEX `IX_ncms_content_tags_FieldAlias_TagId_ContentId` ON `ncms_content_tags` (`FieldAlias`, `TagId`, `ContentId`);


CREATE INDEX `IX_ncms_content_tags_TagId` ON `ncms_content_tags` (`TagId`);


CREATE INDEX `IX_ncms_content_template_rules_BlockId_ParentContentId_IsDefault` ON `ncms_content_template_rules` (`BlockId`, `ParentContentId`, `IsDefault`);


CREATE UNIQUE INDEX `IX_ncms_content_template_rules_BlockId_ParentContentId_Template~` ON `ncms_content_template_rules` (`BlockId`, `ParentContentId`, `TemplateId`);


CREATE INDEX `IX_ncms_content_template_rules_ParentContentId` ON `ncms_content_template_rules` (`ParentContentId`);


CREATE INDEX `IX_ncms_content_template_rules_TemplateId` ON `ncms_content_template_rules` (`TemplateId`);


CREATE INDEX `IX_ncms_contents_Active_PublishAt` ON `ncms_contents` (`Active`, `PublishAt`);


CREATE INDEX `IX_ncms_contents_BlockId_Order` ON `ncms_contents` (`BlockId`, `Order`);


CREATE UNIQUE INDEX `IX_ncms_contents_NormalizedUrl` ON `ncms_contents` (`NormalizedUrl`);


CREATE INDEX `IX_ncms_contents_ParentId` ON `ncms_contents` (`ParentId`);


CREATE INDEX `IX_ncms_contents_RedirectContentId` ON `ncms_contents` (`RedirectContentId`);


CREATE INDEX `IX_ncms_contents_TemplateId` ON `ncms_contents` (`TemplateId`);


CREATE UNIQUE INDEX `IX_ncms_image_presets_Alias` ON `ncms_image_presets` (`Alias`);


CREATE INDEX `IX_ncms_image_presets_Order` ON `ncms_image_presets` (`Order`);


CREATE INDEX `IX_ncms_media_assets_ContentAttributeId` ON `ncms_media_assets` (`ContentAttributeId`);


CREATE INDEX `IX_ncms_media_assets_ContentId` ON `ncms_media_assets` (`ContentId`);


CREATE UNIQUE INDEX `IX_ncms_media_assets_StorageKey` ON `ncms_media_assets` (`StorageKey`);


CREATE UNIQUE INDEX `IX_ncms_module_states_ModuleId` ON `ncms_module_states` (`ModuleId`);


CREATE UNIQUE INDEX `IX_ncms_roles_Alias` ON `ncms_roles` (`Alias`);


CREATE UNIQUE INDEX `IX_ncms_setting_groups_Alias` ON `ncms_setting_groups` (`Alias`);


CREATE UNIQUE INDEX `IX_ncms_settings_GroupId_Alias` ON `ncms_settings` (`GroupId`, `Alias`);


CREATE INDEX `IX_ncms_tag_dictionaries_Alias` ON `ncms_tag_dictionaries` (`Alias`);


CREATE UNIQUE INDEX `IX_ncms_tag_dictionaries_NormalizedAlias` ON `ncms_tag_dictionaries` (`NormalizedAlias`);


CREATE INDEX `IX_ncms_tags_DictionaryId_Alias` ON `ncms_tags` (`DictionaryId`, `Alias`);


CREATE UNIQUE INDEX `IX_ncms_tags_DictionaryId_NormalizedAlias` ON `ncms_tags` (`DictionaryId`, `NormalizedAlias`);


CREATE INDEX `IX_ncms_template_fields_SectionId` ON `ncms_template_fields` (`SectionId`);


CREATE UNIQUE INDEX `IX_ncms_template_fields_TemplateId_Alias` ON `ncms_template_fields` (`TemplateId`, `Alias`);


CREATE UNIQUE INDEX `IX_ncms_template_sections_TemplateId_Alias` ON `ncms_template_sections` (`TemplateId`, `Alias`);


CREATE UNIQUE INDEX `IX_ncms_templates_Alias` ON `ncms_templates` (`Alias`);


CREATE INDEX `IX_ncms_templates_ViewId` ON `ncms_templates` (`ViewId`);


CREATE INDEX `IX_ncms_user_block_permissions_BlockId` ON `ncms_user_block_permissions` (`BlockId`);


CREATE INDEX `IX_ncms_user_roles_RoleId` ON `ncms_user_roles` (`RoleId`);


CREATE INDEX `IX_ncms_user_setting_group_permissions_SettingGroupId` ON `ncms_user_setting_group_permissions` (`SettingGroupId`);


CREATE INDEX `IX_ncms_user_tag_dictionary_permissions_TagDictionaryId` ON `ncms_user_tag_dictionary_permissions` (`TagDictionaryId`);


CREATE UNIQUE INDEX `IX_ncms_users_NormalizedEmail` ON `ncms_users` (`NormalizedEmail`);


CREATE UNIQUE INDEX `IX_ncms_views_Alias` ON `ncms_views` (`Alias`);


ALTER TABLE `ncms_blocks` ADD CONSTRAINT `FK_ncms_blocks_ncms_contents_DefaultParentContentId` FOREIGN KEY (`DefaultParentContentId`) REFERENCES `ncms_contents` (`Id`) ON DELETE SET NULL;


CREATE FULLTEXT INDEX `IX_ncms_content_search_entries_Value` ON `ncms_content_search_entries` (`Value`);
