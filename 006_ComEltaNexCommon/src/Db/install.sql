CREATE TABLE t_config (
  content_key nvarchar(255) NOT NULL PRIMARY KEY,
  content ntext,
  date_create datetime DEFAULT getdate(),
  date_update datetime
);
CREATE TABLE t_dictionnary (
  p_id nvarchar(255) NOT NULL PRIMARY KEY,
  data image
);
CREATE TABLE t_content (
  content_id uniqueidentifier NOT NULL PRIMARY KEY,
  content image,
  signature nvarchar(64),
  content_size int,
  date_create datetime,
  date_update datetime
);
CREATE TABLE t_peer (
  pk_peer_id uniqueidentifier NOT NULL PRIMARY KEY,
  name nvarchar(256),
  description ntext,
  public_key ntext,
  properties ntext,
  has_picture bit DEFAULT 0,
  early bit DEFAULT 0,
  date_create datetime,
  date_update datetime,
  date_delete datetime
);
CREATE TABLE t_group (
  pk_group_id uniqueidentifier NOT NULL PRIMARY KEY,
  name nvarchar(256),
  description ntext,
  grp_type int,
  password nvarchar(64),
  password_required bit DEFAULT 0,
  access_granted bit DEFAULT 0,
  locked bit DEFAULT 0,
  grp_key image,
  grp_iv image,
  early bit DEFAULT 0,
  fk_peer_create_id uniqueidentifier,
  date_create datetime,
  date_update datetime,
  date_delete datetime
);
CREATE TABLE t_peer2group (
  pk_peer2group_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_peer_id uniqueidentifier NOT NULL,
  fk_group_id uniqueidentifier NOT NULL,
  fk_peer_join_id uniqueidentifier,
  date_join datetime,
  leaved bit DEFAULT 0,
  date_leave datetime,
  revoked bit DEFAULT 0,
  date_revoke datetime,
  fk_peer_revoke_id uniqueidentifier,
  is_moderator bit DEFAULT 0,
  fk_peer_moderator_id uniqueidentifier
);
CREATE INDEX idx_t_peer2group ON t_peer2group (fk_group_id, fk_peer_id);
CREATE TABLE t_folder (
  pk_folder_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_group_id uniqueidentifier,
  fk_parent_id uniqueidentifier,
  name nvarchar(256),
  description ntext,
  fk_author_id uniqueidentifier,
  fk_modifier_id uniqueidentifier,
  fk_deletor_id uniqueidentifier,
  early bit DEFAULT 0,
  date_create datetime,
  date_update datetime,
  date_delete datetime
);
CREATE INDEX idx_t_folder ON t_folder (fk_parent_id);
CREATE TABLE t_document (
  pk_document_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_group_id uniqueidentifier,
  fk_folder_id uniqueidentifier,
  name nvarchar(256),
  description ntext,
  version int,
  fk_author_id uniqueidentifier,
  fk_modifier_id uniqueidentifier,
  fk_release_id uniqueidentifier,
  doc_size bigint,
  early bit DEFAULT 0,
  complete bit DEFAULT 0,
  forced bit DEFAULT 0,
  checkout bit DEFAULT 0,
  fk_peer_checkout_id uniqueidentifier,
  fk_checkout_release_id uniqueidentifier,
  fk_deletor_id uniqueidentifier,
  signature nvarchar(64),
  real_path nvarchar(1024),
  date_create datetime,
  date_update datetime,
  date_delete datetime
);
CREATE INDEX idx_t_document ON t_document (fk_folder_id);
CREATE TABLE t_release (
  pk_release_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_document_id uniqueidentifier,
  fk_base_id uniqueidentifier,
  sequence_nb int,
  fk_peer_create_id uniqueidentifier,
  fk_peer_delete_id uniqueidentifier,
  fk_release_val_id uniqueidentifier,
  doc_size bigint,
  release_size bigint,
  early bit DEFAULT 0,
  complete bit DEFAULT 0,
  conflict bit DEFAULT 0,
  validated bit DEFAULT 0,
  quarantine bit DEFAULT 0,
  signature nvarchar(64),
  comment ntext,
  date_create datetime,
  date_delete datetime
);
CREATE INDEX idx_t_release ON t_release (fk_document_id);
CREATE TABLE t_im (
  pk_im_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_group_id uniqueidentifier,
  fk_peer_from_id uniqueidentifier,
  fk_peer_to_id uniqueidentifier,
  conf_id uniqueidentifier,
  content ntext,
  processed bit DEFAULT 0,
  date_receive datetime,
  date_process datetime,
  date_delete datetime
);
CREATE TABLE t_peer_right (
  pk_peer_right_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_peer_id uniqueidentifier,
  fk_DocOrFold_id uniqueidentifier,
  permission int
);
CREATE INDEX idx_t_peer_right ON t_peer_right (fk_DocOrFold_id);
INSERT INTO t_peer_right VALUES (newid(), '00000000-0000-0000-0000-000000000000', '00000000-0000-0000-0000-000000000000', -1);
CREATE TABLE t_delegation (
  pk_delegation_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_group_id uniqueidentifier,
  fk_peer_id uniqueidentifier,
  begin_date datetime,
  end_date datetime,
  comment ntext,
  date_delete datetime
);
CREATE TABLE t_redo_log (
  pk_message_id uniqueidentifier NOT NULL PRIMARY KEY,
  fk_group_id uniqueidentifier,
  fk_peer_from_id uniqueidentifier,
  fk_peer_to_id uniqueidentifier,
  invoke_date datetime,
  type_id uniqueidentifier,
  object_id uniqueidentifier,
  method_id int,
  args image,
  args_size int,
  args_hash varbinary(64),
  localhost bit,
  remote bit
);
CREATE INDEX idx_t_redo_log ON t_redo_log (type_id, object_id);
CREATE TABLE t_redo_log_sources (
  fk_message_id uniqueidentifier NOT NULL,
  source_id uniqueidentifier NOT NULL,
  PRIMARY KEY (fk_message_id, source_id)
);
CREATE TABLE t_sync_log (
  fk_message_id uniqueidentifier NOT NULL,
  fk_peer_id uniqueidentifier NOT NULL,
  sync_log_date datetime,
  PRIMARY KEY (fk_message_id, fk_peer_id)
);
