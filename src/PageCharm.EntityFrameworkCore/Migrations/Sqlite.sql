CREATE TABLE "ncms_backups" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_backups" PRIMARY KEY AUTOINCREMENT,
    "StorageKey" TEXT NOT NULL,
    "FileName" TEXT NOT NULL,
    "ContentType" TEXT NOT NULL,
    "Kind" TEXT NOT NULL,
    "ProviderName" TEXT NULL,
    "CreatedAt" TEXT NOT NULL
);


CREATE TABLE "ncms_image_presets" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_image_presets" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Order" INTEGER NOT NULL,
    "ResizeMode" TEXT NOT NULL,
    "Format" TEXT NOT NULL,
    "BackgroundColor" TEXT NULL,
    "SrcSetWidths" TEXT NULL,
    "Active" INTEGER NOT NULL DEFAULT 1,
    "SrcSetEnabled" INTEGER NOT NULL DEFAULT 0
);


CREATE TABLE "ncms_module_states" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_module_states" PRIMARY KEY AUTOINCREMENT,
    "ModuleId" TEXT NOT NULL,
    "Version" TEXT NOT NULL,
    "InstalledAt" TEXT NOT NULL,
    "UpdatedAt" TEXT NOT NULL
);


CREATE TABLE "ncms_roles" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_roles" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL
);


CREATE TABLE "ncms_setting_groups" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_setting_groups" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL
);


CREATE TABLE "ncms_tag_dictionaries" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_tag_dictionaries" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "NormalizedAlias" TEXT NOT NULL,
    "Name" TEXT NOT NULL
);


CREATE TABLE "ncms_users" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_users" PRIMARY KEY AUTOINCREMENT,
    "Email" TEXT NOT NULL,
    "NormalizedEmail" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "PasswordHash" TEXT NOT NULL,
    "PasswordChangeRequired" INTEGER NOT NULL DEFAULT 0,
    "AccessFailedCount" INTEGER NOT NULL DEFAULT 0
);


CREATE TABLE "ncms_views" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_views" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Path" TEXT NOT NULL
);


CREATE TABLE "ncms_settings" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_settings" PRIMARY KEY AUTOINCREMENT,
    "GroupId" INTEGER NOT NULL,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Type" TEXT NOT NULL,
    "ValueJson" TEXT NULL,
    CONSTRAINT "FK_ncms_settings_ncms_setting_groups_GroupId" FOREIGN KEY ("GroupId") REFERENCES "ncms_setting_groups" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_tags" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_tags" PRIMARY KEY AUTOINCREMENT,
    "DictionaryId" INTEGER NOT NULL,
    "Alias" TEXT NOT NULL,
    "NormalizedAlias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    CONSTRAINT "FK_ncms_tags_ncms_tag_dictionaries_DictionaryId" FOREIGN KEY ("DictionaryId") REFERENCES "ncms_tag_dictionaries" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_user_roles" (
    "UserId" INTEGER NOT NULL,
    "RoleId" INTEGER NOT NULL,
    CONSTRAINT "PK_ncms_user_roles" PRIMARY KEY ("UserId", "RoleId"),
    CONSTRAINT "FK_ncms_user_roles_ncms_roles_RoleId" FOREIGN KEY ("RoleId") REFERENCES "ncms_roles" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_ncms_user_roles_ncms_users_UserId" FOREIGN KEY ("UserId") REFERENCES "ncms_users" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_user_setting_group_permissions" (
    "UserId" INTEGER NOT NULL,
    "SettingGroupId" INTEGER NOT NULL,
    CONSTRAINT "PK_ncms_user_setting_group_permissions" PRIMARY KEY ("UserId", "SettingGroupId"),
    CONSTRAINT "FK_ncms_user_setting_group_permissions_ncms_setting_groups_SettingGroupId" FOREIGN KEY ("SettingGroupId") REFERENCES "ncms_setting_groups" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_user_setting_group_permissions_ncms_users_UserId" FOREIGN KEY ("UserId") REFERENCES "ncms_users" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_user_tag_dictionary_permissions" (
    "UserId" INTEGER NOT NULL,
    "TagDictionaryId" INTEGER NOT NULL,
    CONSTRAINT "PK_ncms_user_tag_dictionary_permissions" PRIMARY KEY ("UserId", "TagDictionaryId"),
    CONSTRAINT "FK_ncms_user_tag_dictionary_permissions_ncms_tag_dictionaries_TagDictionaryId" FOREIGN KEY ("TagDictionaryId") REFERENCES "ncms_tag_dictionaries" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_user_tag_dictionary_permissions_ncms_users_UserId" FOREIGN KEY ("UserId") REFERENCES "ncms_users" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_templates" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_templates" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "SeoEnabled" INTEGER NOT NULL DEFAULT 0,
    "PublicationSchedulingEnabled" INTEGER NOT NULL DEFAULT 0,
    "ViewId" INTEGER NULL,
    CONSTRAINT "FK_ncms_templates_ncms_views_ViewId" FOREIGN KEY ("ViewId") REFERENCES "ncms_views" ("Id") ON DELETE SET NULL
);


CREATE TABLE "ncms_template_sections" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_template_sections" PRIMARY KEY AUTOINCREMENT,
    "TemplateId" INTEGER NOT NULL,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    CONSTRAINT "FK_ncms_template_sections_ncms_templates_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "ncms_templates" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_template_fields" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_template_fields" PRIMARY KEY AUTOINCREMENT,
    "TemplateId" INTEGER NOT NULL,
    "SectionId" INTEGER NULL,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Type" TEXT NOT NULL,
    CONSTRAINT "FK_ncms_template_fields_ncms_template_sections_SectionId" FOREIGN KEY ("SectionId") REFERENCES "ncms_template_sections" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ncms_template_fields_ncms_templates_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "ncms_templates" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_blocks" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_blocks" PRIMARY KEY AUTOINCREMENT,
    "Alias" TEXT NOT NULL,
    "Name" TEXT NOT NULL,
    "Description" TEXT NULL,
    "DefaultParentContentId" INTEGER NULL,
    CONSTRAINT "FK_ncms_blocks_ncms_contents_DefaultParentContentId" FOREIGN KEY ("DefaultParentContentId") REFERENCES "ncms_contents" ("Id") ON DELETE SET NULL
);


CREATE TABLE "ncms_contents" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_contents" PRIMARY KEY AUTOINCREMENT,
    "BlockId" INTEGER NOT NULL,
    "TemplateId" INTEGER NOT NULL,
    "ParentId" INTEGER NULL,
    "Name" TEXT NOT NULL,
    "Url" TEXT NOT NULL,
    "NormalizedUrl" TEXT NOT NULL,
    "IsHome" INTEGER NOT NULL DEFAULT 0,
    "AllowDelete" INTEGER NOT NULL DEFAULT 1,
    "IncludeInSitemap" INTEGER NOT NULL DEFAULT 1,
    "RedirectEnabled" INTEGER NOT NULL DEFAULT 0,
    "RedirectUrl" TEXT NULL,
    "RedirectStatusCode" INTEGER NOT NULL DEFAULT 302,
    "RedirectContentId" INTEGER NULL,
    "Active" INTEGER NOT NULL,
    "Order" INTEGER NOT NULL,
    "PublishAt" TEXT NULL,
    "CreatedAt" TEXT NOT NULL,
    "UpdatedAt" TEXT NOT NULL,
    CONSTRAINT "FK_ncms_contents_ncms_blocks_BlockId" FOREIGN KEY ("BlockId") REFERENCES "ncms_blocks" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_ncms_contents_ncms_contents_ParentId" FOREIGN KEY ("ParentId") REFERENCES "ncms_contents" ("Id") ON DELETE RESTRICT,
    CONSTRAINT "FK_ncms_contents_ncms_contents_RedirectContentId" FOREIGN KEY ("RedirectContentId") REFERENCES "ncms_contents" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ncms_contents_ncms_templates_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "ncms_templates" ("Id") ON DELETE RESTRICT
);


CREATE TABLE "ncms_user_block_permissions" (
    "UserId" INTEGER NOT NULL,
    "BlockId" INTEGER NOT NULL,
    CONSTRAINT "PK_ncms_user_block_permissions" PRIMARY KEY ("UserId", "BlockId"),
    CONSTRAINT "FK_ncms_user_block_permissions_ncms_blocks_BlockId" FOREIGN KEY ("BlockId") REFERENCES "ncms_blocks" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_user_block_permissions_ncms_users_UserId" FOREIGN KEY ("UserId") REFERENCES "ncms_users" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_content_attributes" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_content_attributes" PRIMARY KEY AUTOINCREMENT,
    "ContentId" INTEGER NOT NULL,
    "TemplateFieldId" INTEGER NULL,
    "Alias" TEXT NOT NULL,
    "StringValue" TEXT NULL,
    "JsonValue" TEXT NULL,
    "IntegerValue" INTEGER NULL,
    "DecimalValue" TEXT NULL,
    "BooleanValue" INTEGER NULL,
    "DateValue" TEXT NULL,
    "TimeValue" TEXT NULL,
    "DateTimeValue" TEXT NULL,
    "StringValueIndex" TEXT NULL,
    "JsonValueIndex" TEXT NULL,
    CONSTRAINT "FK_ncms_content_attributes_ncms_contents_ContentId" FOREIGN KEY ("ContentId") REFERENCES "ncms_contents" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_content_attributes_ncms_template_fields_TemplateFieldId" FOREIGN KEY ("TemplateFieldId") REFERENCES "ncms_template_fields" ("Id") ON DELETE SET NULL
);


CREATE TABLE "ncms_content_context_settings" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_content_context_settings" PRIMARY KEY AUTOINCREMENT,
    "BlockId" INTEGER NOT NULL,
    "ParentContentId" INTEGER NULL,
    "UseIdSlug" INTEGER NOT NULL DEFAULT 0,
    CONSTRAINT "FK_ncms_content_context_settings_ncms_blocks_BlockId" FOREIGN KEY ("BlockId") REFERENCES "ncms_blocks" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_content_context_settings_ncms_contents_ParentContentId" FOREIGN KEY ("ParentContentId") REFERENCES "ncms_contents" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_content_search_entries" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_content_search_entries" PRIMARY KEY AUTOINCREMENT,
    "ContentId" INTEGER NOT NULL,
    "Alias" TEXT NOT NULL,
    "Value" TEXT NOT NULL,
    CONSTRAINT "FK_ncms_content_search_entries_ncms_contents_ContentId" FOREIGN KEY ("ContentId") REFERENCES "ncms_contents" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_content_template_rules" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_content_template_rules" PRIMARY KEY AUTOINCREMENT,
    "BlockId" INTEGER NOT NULL,
    "ParentContentId" INTEGER NULL,
    "TemplateId" INTEGER NOT NULL,
    "IsDefault" INTEGER NOT NULL,
    CONSTRAINT "FK_ncms_content_template_rules_ncms_blocks_BlockId" FOREIGN KEY ("BlockId") REFERENCES "ncms_blocks" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_content_template_rules_ncms_contents_ParentContentId" FOREIGN KEY ("ParentContentId") REFERENCES "ncms_contents" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_content_template_rules_ncms_templates_TemplateId" FOREIGN KEY ("TemplateId") REFERENCES "ncms_templates" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_content_tags" (
    "ContentAttributeId" INTEGER NOT NULL,
    "TagId" INTEGER NOT NULL,
    "ContentId" INTEGER NOT NULL,
    "FieldAlias" TEXT NOT NULL,
    CONSTRAINT "PK_ncms_content_tags" PRIMARY KEY ("ContentAttributeId", "TagId"),
    CONSTRAINT "FK_ncms_content_tags_ncms_content_attributes_ContentAttributeId" FOREIGN KEY ("ContentAttributeId") REFERENCES "ncms_content_attributes" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_ncms_content_tags_ncms_tags_TagId" FOREIGN KEY ("TagId") REFERENCES "ncms_tags" ("Id") ON DELETE CASCADE
);


CREATE TABLE "ncms_media_assets" (
    "Id" INTEGER NOT NULL CONSTRAINT "PK_ncms_media_assets" PRIMARY KEY AUTOINCREMENT,
    "ContentId" INTEGER NOT NULL,
    "ContentAttributeId" INTEGER NULL,
    "FileName" TEXT NOT NULL,
    "ContentType" TEXT NOT NULL,
    "StorageKey" TEXT NOT NULL,
    "Url" TEXT NULL,
    "Alt" TEXT NULL,
    CONSTRAINT "FK_ncms_media_assets_ncms_content_attributes_ContentAttributeId" FOREIGN KEY ("ContentAttributeId") REFERENCES "ncms_content_attributes" ("Id") ON DELETE SET NULL,
    CONSTRAINT "FK_ncms_media_assets_ncms_contents_ContentId" FOREIGN KEY ("ContentId") REFERENCES "ncms_contents" ("Id") ON DELETE CASCADE
);


CREATE INDEX "IX_ncms_backups_CreatedAt" ON "ncms_backups" ("CreatedAt");


CREATE UNIQUE INDEX "IX_ncms_backups_StorageKey" ON "ncms_backups" ("StorageKey");


CREATE UNIQUE INDEX "IX_ncms_blocks_Alias" ON "ncms_blocks" ("Alias");


CREATE INDEX "IX_ncms_blocks_DefaultParentContentId" ON "ncms_blocks" ("DefaultParentContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_BooleanValue_ContentId" ON "ncms_content_attributes" ("Alias", "BooleanValue", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_DateTimeValue_ContentId" ON "ncms_content_attributes" ("Alias", "DateTimeValue", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_DateValue_ContentId" ON "ncms_content_attributes" ("Alias", "DateValue", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_DecimalValue_ContentId" ON "ncms_content_attributes" ("Alias", "DecimalValue", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_IntegerValue_ContentId" ON "ncms_content_attributes" ("Alias", "IntegerValue", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_JsonValueIndex_ContentId" ON "ncms_content_attributes" ("Alias", "JsonValueIndex", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_StringValueIndex_ContentId" ON "ncms_content_attributes" ("Alias", "StringValueIndex", "ContentId");


CREATE INDEX "IX_ncms_content_attributes_Alias_TimeValue_ContentId" ON "ncms_content_attributes" ("Alias", "TimeValue", "ContentId");


CREATE UNIQUE INDEX "IX_ncms_content_attributes_ContentId_Alias" ON "ncms_content_attributes" ("ContentId", "Alias");


CREATE INDEX "IX_ncms_content_attributes_TemplateFieldId" ON "ncms_content_attributes" ("TemplateFieldId");


CREATE INDEX "IX_ncms_content_context_settings_BlockId_ParentContentId" ON "ncms_content_context_settings" ("BlockId", "ParentContentId");


CREATE INDEX "IX_ncms_content_context_settings_ParentContentId" ON "ncms_content_context_settings" ("ParentContentId");


CREATE INDEX "IX_ncms_content_search_entries_Alias_ContentId" ON "ncms_content_search_entries" ("Alias", "ContentId");


CREATE INDEX "IX_ncms_content_search_entries_ContentId_Alias" ON "ncms_content_search_entries" ("ContentId", "Alias");


CREATE INDEX "IX_ncms_content_tags_ContentId_TagId" ON "ncms_content_tags" ("ContentId", "TagId");


CREATE INDEX "IX_ncms_content_tags_FieldAlias_TagId_ContentId" ON "ncms_content_tags" ("FieldAlias", "TagId", "ContentId");


CREATE INDEX "IX_ncms_content_tags_TagId" ON "ncms_content_tags" ("TagId");


CREATE INDEX "IX_ncms_content_template_rules_BlockId_ParentContentId_IsDefault" ON "ncms_content_template_rules" ("BlockId", "ParentContentId", "IsDefault");


CREATE UNIQUE INDEX "IX_ncms_content_template_rules_BlockId_ParentContentId_TemplateId" ON "ncms_content_template_rules" ("BlockId", "ParentContentId", "TemplateId");


CREATE INDEX "IX_ncms_content_template_rules_ParentContentId" ON "ncms_content_template_rules" ("ParentContentId");


CREATE INDEX "IX_ncms_content_template_rules_TemplateId" ON "ncms_content_template_rules" ("TemplateId");


CREATE INDEX "IX_ncms_contents_Active_PublishAt" ON "ncms_contents" ("Active", "PublishAt");


CREATE INDEX "IX_ncms_contents_BlockId_Order" ON "ncms_contents" ("BlockId", "Order");


CREATE UNIQUE INDEX "IX_ncms_contents_NormalizedUrl" ON "ncms_contents" ("NormalizedUrl");


CREATE INDEX "IX_ncms_contents_ParentId" ON "ncms_contents" ("ParentId");


CREATE INDEX "IX_ncms_contents_RedirectContentId" ON "ncms_contents" ("RedirectContentId");


CREATE INDEX "IX_ncms_contents_TemplateId" ON "ncms_contents" ("TemplateId");


CREATE UNIQUE INDEX "IX_ncms_image_presets_Alias" ON "ncms_image_presets" ("Alias");


CREATE INDEX "IX_ncms_image_presets_Order" ON "ncms_image_presets" ("Order");


CREATE INDEX "IX_ncms_media_assets_ContentAttributeId" ON "ncms_media_assets" ("ContentAttributeId");


CREATE INDEX "IX_ncms_media_assets_ContentId" ON "ncms_media_assets" ("ContentId");


CREATE UNIQUE INDEX "IX_ncms_media_assets_StorageKey" ON "ncms_media_assets" ("StorageKey");


CREATE UNIQUE INDEX "IX_ncms_module_states_ModuleId" ON "ncms_module_states" ("ModuleId");


CREATE UNIQUE INDEX "IX_ncms_roles_Alias" ON "ncms_roles" ("Alias");


CREATE UNIQUE INDEX "IX_ncms_setting_groups_Alias" ON "ncms_setting_groups" ("Alias");


CREATE UNIQUE INDEX "IX_ncms_settings_GroupId_Alias" ON "ncms_settings" ("GroupId", "Alias");


CREATE INDEX "IX_ncms_tag_dictionaries_Alias" ON "ncms_tag_dictionaries" ("Alias");


CREATE UNIQUE INDEX "IX_ncms_tag_dictionaries_NormalizedAlias" ON "ncms_tag_dictionaries" ("NormalizedAlias");


CREATE INDEX "IX_ncms_tags_DictionaryId_Alias" ON "ncms_tags" ("DictionaryId", "Alias");


CREATE UNIQUE INDEX "IX_ncms_tags_DictionaryId_NormalizedAlias" ON "ncms_tags" ("DictionaryId", "NormalizedAlias");


CREATE INDEX "IX_ncms_template_fields_SectionId" ON "ncms_template_fields" ("SectionId");


CREATE UNIQUE INDEX "IX_ncms_template_fields_TemplateId_Alias" ON "ncms_template_fields" ("TemplateId", "Alias");


CREATE UNIQUE INDEX "IX_ncms_template_sections_TemplateId_Alias" ON "ncms_template_sections" ("TemplateId", "Alias");


CREATE UNIQUE INDEX "IX_ncms_templates_Alias" ON "ncms_templates" ("Alias");


CREATE INDEX "IX_ncms_templates_ViewId" ON "ncms_templates" ("ViewId");


CREATE INDEX "IX_ncms_user_block_permissions_BlockId" ON "ncms_user_block_permissions" ("BlockId");


CREATE INDEX "IX_ncms_user_roles_RoleId" ON "ncms_user_roles" ("RoleId");


CREATE INDEX "IX_ncms_user_setting_group_permissions_SettingGroupId" ON "ncms_user_setting_group_permissions" ("SettingGroupId");


CREATE INDEX "IX_ncms_user_tag_dictionary_permissions_TagDictionaryId" ON "ncms_user_tag_dictionary_permissions" ("TagDictionaryId");


CREATE UNIQUE INDEX "IX_ncms_users_NormalizedEmail" ON "ncms_users" ("NormalizedEmail");


CREATE UNIQUE INDEX "IX_ncms_views_Alias" ON "ncms_views" ("Alias");


