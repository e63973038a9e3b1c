-- Stand-in of the ERP database on PostgreSQL (loaded by setup.sh into an empty database).
-- Schema ifsapp holds the tables and views the jobs read and write; each ERP package
-- (Doc_Issue_API, Client_SYS, ...) is a schema of the same name holding the methods the code
-- calls; public holds the Oracle compatibility (dual, nvl, instr, trunc, wm_concat, all_tab_columns);
-- decode, sysdate, varchar2, ROWNUM, LISTAGG and TABLE() are rewritten by 020's data access (OracleText).
SET ROLE ifsapp;
CREATE SCHEMA ifsapp;
SET search_path = ifsapp, public;

-- Oracle compatibility ------------------------------------------------------------------------
CREATE TABLE public.dual (dummy varchar(1) DEFAULT 'X');
INSERT INTO public.dual VALUES ('X');
CREATE FUNCTION public.nvl(a anycompatible, b anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce(a, b)';
CREATE FUNCTION public.wm_concat_step(acc text, v text) RETURNS text LANGUAGE sql IMMUTABLE AS
  $$SELECT CASE WHEN v IS NULL THEN acc WHEN acc IS NULL THEN v ELSE acc || ',' || v END$$;
CREATE AGGREGATE public.wm_concat(text) (SFUNC = public.wm_concat_step, STYPE = text);
-- date + n / date - n count days, as in Oracle
CREATE FUNCTION public.oracle_date_add(d timestamp, n numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT d + n * interval '1 day'$$;
CREATE FUNCTION public.oracle_date_sub(d timestamp, n numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT d - n * interval '1 day'$$;
CREATE OPERATOR public.+ (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = public.oracle_date_add);
CREATE OPERATOR public.- (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = public.oracle_date_sub);
-- An empty string is NULL in Oracle, so instr(s, '') is NULL.
CREATE FUNCTION public.instr(s text, sub text) RETURNS int LANGUAGE sql IMMUTABLE AS $$SELECT strpos(s, nullif(sub, ''))$$;
-- TO_DATE of a value bound as a date keeps it.
CREATE FUNCTION public.to_date(d timestamp, fmt text) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT d';
CREATE FUNCTION public.trunc(d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT date_trunc(''day'', d)';
CREATE VIEW public.all_tab_columns AS SELECT upper(table_schema) owner, upper(table_name) table_name, upper(column_name) column_name,
  upper(data_type) data_type, ordinal_position column_id FROM information_schema.columns;
CREATE PROCEDURE public.raise_application_error(code int, message text) LANGUAGE plpgsql AS $$
BEGIN RAISE EXCEPTION 'ORA%: %', -code, message USING ERRCODE = 'P0001'; END $$;
CREATE SCHEMA dbms_lob;
CREATE FUNCTION dbms_lob.getlength(b bytea) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT octet_length(b)::bigint';

-- Foundation ------------------------------------------------------------------------------------
CREATE SEQUENCE objid_seq;
CREATE FUNCTION public.new_objid() RETURNS text LANGUAGE sql AS $$SELECT 'AAA' || lpad(nextval('ifsapp.objid_seq')::text, 8, '0')$$;
CREATE FUNCTION public.new_objversion() RETURNS text LANGUAGE sql AS $$SELECT to_char(clock_timestamp(), 'YYYYMMDDHH24MISSUS')$$;

CREATE TABLE fnd_user (identity text PRIMARY KEY, description text, active text DEFAULT 'TRUE');
CREATE TABLE person_info (person_id text PRIMARY KEY, name text, user_id text, phone text, mobile text, fax text, e_mail text, home_address text, objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion());
CREATE TABLE fndrr_client_profile (profile_id text PRIMARY KEY, description text);
CREATE TABLE fndrr_user_client_profile (identity text, profile_id text, ordinal int DEFAULT 0);
CREATE TABLE fndrr_client_profile_value (profile_id text, profile_section text, profile_entry text, profile_value text,
  objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion(), PRIMARY KEY (profile_id, profile_section, profile_entry));
CREATE TABLE company (company text PRIMARY KEY, name text, country text);
CREATE TABLE user_finance (userid text, company text, default_company text DEFAULT 'TRUE');
CREATE TABLE user_allowed_site (userid text, contract text, user_site_type text DEFAULT 'DEFAULT SITE');
-- Presentation objects (the ribbon items the configuration enables) granted to users through roles.
CREATE TABLE fnd_user_role (identity text, role text, PRIMARY KEY (identity, role));
CREATE TABLE pres_object_grant (po_id text, role text, PRIMARY KEY (po_id, role));

CREATE SCHEMA fnd_session_api;
CREATE FUNCTION fnd_session_api.get_fnd_user() RETURNS text LANGUAGE sql STABLE AS 'SELECT upper(session_user::text)';
CREATE FUNCTION fnd_session_api.get_language() RETURNS text LANGUAGE sql STABLE AS $$SELECT 'en'::text$$;

CREATE SCHEMA error_sys;
CREATE PROCEDURE error_sys.record_general(lu_name text, message text) LANGUAGE plpgsql AS $$
BEGIN RAISE EXCEPTION '%', message USING ERRCODE = 'P0001', DETAIL = lu_name; END $$;

-- Attribute strings: NAME chr(31) VALUE chr(30) ...
CREATE SCHEMA client_sys;
CREATE PROCEDURE client_sys.clear_attr(INOUT attr text) LANGUAGE plpgsql AS $$ BEGIN attr := NULL; END $$;
CREATE PROCEDURE client_sys.add_to_attr(name text, value text, INOUT attr text) LANGUAGE plpgsql AS $$
BEGIN attr := coalesce(attr, '') || name || chr(31) || coalesce(value, '') || chr(30); END $$;
CREATE FUNCTION client_sys.get_item_value(name text, attr text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT nullif(split_part(item, chr(31), 2), '') FROM unnest(string_to_array(coalesce(attr, ''), chr(30))) item
  WHERE split_part(item, chr(31), 1) = name LIMIT 1 $$;
CREATE FUNCTION client_sys.get_key_reference_value(key_ref text, name text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT nullif(substr(part, length(name) + 2), '') FROM unnest(string_to_array(coalesce(key_ref, ''), '^')) part
  WHERE part LIKE name || '=%' LIMIT 1 $$;
-- The key reference of a logical unit: its key columns, each followed by "=^" (ORDER_NO=^).
CREATE PROCEDURE client_sys.get_key_reference(INOUT key_ref text, lu_name text) LANGUAGE plpgsql AS $$
BEGIN
  SELECT string_agg(upper(k) || '=^', '' ORDER BY ord) INTO key_ref FROM dictionary_sys.key_columns(lu_name) WITH ORDINALITY AS t(k, ord);
END $$;

-- The data dictionary comes from the catalog: a logical unit is the table of the same name
-- (CustomerOrder = customer_order), its keys are the table's primary key.
CREATE SCHEMA dictionary_sys;
CREATE FUNCTION dictionary_sys.table_of(lu_name text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT lower(regexp_replace(lu_name, '([a-z0-9])([A-Z])', '\1_\2', 'g')) $$;
CREATE FUNCTION dictionary_sys.get_logical_unit(view_name text, object_type text DEFAULT 'VIEW') RETURNS text LANGUAGE sql STABLE AS $$
  SELECT replace(initcap(replace(lower(view_name), '_', ' ')), ' ', '')
  FROM information_schema.tables WHERE table_schema = 'ifsapp' AND table_name = lower(view_name) $$;
CREATE FUNCTION dictionary_sys.key_columns(lu_name text) RETURNS SETOF text LANGUAGE sql STABLE AS $$
  SELECT kcu.column_name::text FROM information_schema.table_constraints tc
  JOIN information_schema.key_column_usage kcu ON kcu.constraint_name = tc.constraint_name AND kcu.table_schema = tc.table_schema
  WHERE tc.table_schema = 'ifsapp' AND tc.table_name = dictionary_sys.table_of(lu_name) AND tc.constraint_type = 'PRIMARY KEY'
  ORDER BY kcu.ordinal_position $$;
-- The views of the logical units (a view of the table's logical unit, or the table itself).
CREATE VIEW dictionary_sys_view_tab AS SELECT upper(table_name) view_name, dictionary_sys.get_logical_unit(table_name) lu_name
  FROM information_schema.tables WHERE table_schema = 'ifsapp';

CREATE SCHEMA reference_sys;
CREATE PROCEDURE reference_sys.get_lov_properties_(view_name_ text, INOUT key_names_ text, INOUT col_names_ text, INOUT col_prompts_ text,
  INOUT col_types_ text, INOUT col_refs_ text, INOUT col_db_names_ text, INOUT sort_info_ text, INOUT validity_mode_ text DEFAULT NULL) LANGUAGE plpgsql AS $$
BEGIN
  SELECT string_agg(upper(k), ',') INTO key_names_ FROM dictionary_sys.key_columns(dictionary_sys.get_logical_unit(view_name_)) k;
  SELECT string_agg(upper(column_name), ',' ORDER BY ordinal_position),
         string_agg(initcap(replace(column_name, '_', ' ')) || '^', '' ORDER BY ordinal_position),
         string_agg(upper(data_type) || '^', '' ORDER BY ordinal_position),
         string_agg(CASE WHEN column_name LIKE '%\_db' THEN upper(column_name) || '^' END, '' ORDER BY ordinal_position)
    INTO col_names_, col_prompts_, col_types_, col_db_names_
    FROM information_schema.columns WHERE table_schema = 'ifsapp' AND table_name = lower(view_name_) AND column_name NOT IN ('objid', 'objkey', 'objversion');
  col_refs_ := NULL; sort_info_ := key_names_; validity_mode_ := NULL;
END $$;
CREATE PROCEDURE reference_sys.get_lov_properties__(view_name_ text, INOUT key_names_ text, INOUT col_names_ text, INOUT col_prompts_ text,
  INOUT col_types_ text, INOUT col_refs_ text, INOUT col_db_names_ text, INOUT sort_info_ text, return_parent_keys_ boolean) LANGUAGE plpgsql AS $$
BEGIN
  CALL reference_sys.get_lov_properties_(view_name_, key_names_, col_names_, col_prompts_, col_types_, col_refs_, col_db_names_, sort_info_);
END $$;

-- An object of a logical unit exists when its table has a row with the key reference's values.
CREATE SCHEMA object_connection_sys;
CREATE FUNCTION object_connection_sys.get_logical_unit_description(lu_name text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT regexp_replace(lu_name, '([a-z0-9])([A-Z])', '\1 \2', 'g') $$;
CREATE FUNCTION object_connection_sys.get_instance_description(lu_name text, service text, key_ref text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT string_agg(substr(part, strpos(part, '=') + 1), ' - ') FROM unnest(string_to_array(key_ref, '^')) part WHERE part <> '' $$;
CREATE FUNCTION object_connection_sys.check_object_exists(lu_name text, key_ref text, object_type text DEFAULT 'VIEW') RETURNS text LANGUAGE plpgsql STABLE AS $$
DECLARE cond text; found_ boolean;
BEGIN
  SELECT string_agg(format('%I = %L', k, client_sys.get_key_reference_value(key_ref, upper(k))), ' AND ') INTO cond
    FROM dictionary_sys.key_columns(lu_name) k;
  IF cond IS NULL THEN RETURN 'FALSE'; END IF;
  EXECUTE format('SELECT EXISTS (SELECT 1 FROM ifsapp.%I WHERE %s)', dictionary_sys.table_of(lu_name), cond) INTO found_;
  RETURN CASE WHEN found_ THEN 'TRUE' ELSE 'FALSE' END;
END $$;

-- Document management ---------------------------------------------------------------------------
CREATE TABLE doc_class (doc_class text PRIMARY KEY, doc_name text, obj_conn_req_db text DEFAULT 'FALSE',
  view_file_req text DEFAULT 'FALSE', archiving_type text);
-- The value lists of the check-in fields (code, text).
CREATE TABLE doc_post_type_lov (post_type_db text, description text);
CREATE TABLE doc_archive_lov (doc_arch_no text, description text);
CREATE TABLE doc_archive_status_lov (doc_arch_status text, description text);
CREATE TABLE doc_security_class_lov (security_class text, description text);
CREATE TABLE doc_format (format_size text PRIMARY KEY, description text);
CREATE TABLE doc_class_format (doc_class text, format_size text, PRIMARY KEY (doc_class, format_size));
CREATE TABLE document_reason_for_issue (doc_class text, reason_for_issue text, description text, PRIMARY KEY (doc_class, reason_for_issue));
CREATE VIEW doc_class_reason_for_issue_lov AS SELECT doc_class, reason_for_issue, description FROM document_reason_for_issue;
CREATE TABLE application_language (language_code text PRIMARY KEY, description text);
CREATE TABLE edm_application (document_type text, file_type text PRIMARY KEY, file_extension text UNIQUE, description text,
  file_extention text GENERATED ALWAYS AS (upper(file_extension)) STORED);
-- The file types the suite's hosts check in: Word, Excel, PowerPoint, Outlook's mails and PDF, one for each extension the code names.
INSERT INTO edm_application (document_type, file_type, file_extension, description) VALUES ('ORIGINAL', 'WORD', 'DOCX', 'Word'),
  ('ORIGINAL', 'EXCEL', 'XLSX', 'Excel'), ('ORIGINAL', 'POWERPOINT', 'PPTX', 'PowerPoint'), ('ORIGINAL', 'OUTLOOK', 'MSG', 'Outlook mail'), ('ORIGINAL', 'PDF', 'PDF', 'PDF'),
  ('ORIGINAL', 'DOC', 'DOC', 'Word'), ('ORIGINAL', 'DOCM', 'DOCM', 'Word'), ('ORIGINAL', 'DOTX', 'DOTX', 'Word'), ('ORIGINAL', 'DOTM', 'DOTM', 'Word'),
  ('ORIGINAL', 'XLS', 'XLS', 'Excel'), ('ORIGINAL', 'XLSM', 'XLSM', 'Excel'), ('ORIGINAL', 'XLTX', 'XLTX', 'Excel'), ('ORIGINAL', 'XLSB', 'XLSB', 'Excel'),
  ('ORIGINAL', 'XLTM', 'XLTM', 'Excel'), ('ORIGINAL', 'PPT', 'PPT', 'PowerPoint'), ('ORIGINAL', 'PPTM', 'PPTM', 'PowerPoint'), ('ORIGINAL', 'POTX', 'POTX', 'PowerPoint');
CREATE TABLE doc_title (doc_class text, doc_no text, title text, info text, user_created text DEFAULT fnd_session_api.get_fnd_user(),
  objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion(), objkey text DEFAULT new_objid(), PRIMARY KEY (doc_class, doc_no));
CREATE TABLE doc_issue (doc_class text, doc_no text, doc_sheet text, doc_rev text, title text, format_size text, language_code text,
  state text DEFAULT 'Preliminary', reason_for_issue text, rev_comment text, doc_resp_sign text, correspondent text, party_type_db text,
  letter_date text, attention text, reference text, close_by text, doc_arch_no text, doc_arch_status text, security_class text,
  description4 text, description5 text, description6 text, doc_post_type_db text, access_control_db text DEFAULT 'FALSE',
  user_created text DEFAULT fnd_session_api.get_fnd_user(), dt_cre timestamp DEFAULT localtimestamp(0),
  objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion(), objkey text DEFAULT new_objid(),
  objstate text GENERATED ALWAYS AS (state) STORED, rev_no int, file_type text, approval_update text DEFAULT 'FALSE',
  doc_rev_text text GENERATED ALWAYS AS (rev_comment) STORED, dt_doc_rev timestamp DEFAULT localtimestamp(0),
  PRIMARY KEY (doc_class, doc_no, doc_sheet, doc_rev));
-- REV_NO numbers the revisions of a document sheet in the order they are made.
CREATE FUNCTION doc_issue_rev_no() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  SELECT coalesce(max(rev_no), 0) + 1 INTO NEW.rev_no FROM ifsapp.doc_issue WHERE doc_class = NEW.doc_class AND doc_no = NEW.doc_no AND doc_sheet = NEW.doc_sheet;
  RETURN NEW;
END $$;
CREATE TRIGGER doc_issue_rev_no BEFORE INSERT ON doc_issue FOR EACH ROW EXECUTE FUNCTION doc_issue_rev_no();
CREATE VIEW doc_issue_reference AS SELECT * FROM doc_issue;
CREATE VIEW doc_issue_cfv AS SELECT * FROM doc_issue;
CREATE TABLE document_issue_history (doc_class text, doc_no text, doc_sheet text, doc_rev text, line_no bigint GENERATED ALWAYS AS IDENTITY,
  info_category text DEFAULT 'Info', note text, created_by text DEFAULT fnd_session_api.get_fnd_user(), date_created timestamp DEFAULT clock_timestamp());
-- Who may see a revision: a person, or the members of a group (person '*' stands for everyone).
-- The person who makes a revision may see it.
CREATE TABLE document_group_members (group_id text, person_id text, PRIMARY KEY (group_id, person_id));
CREATE TABLE document_issue_access (doc_class text, doc_no text, doc_sheet text, doc_rev text, person_id text, group_id text, view_access int DEFAULT 1);
CREATE FUNCTION doc_issue_access_of_creator() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO ifsapp.document_issue_access (doc_class, doc_no, doc_sheet, doc_rev, person_id)
    VALUES (NEW.doc_class, NEW.doc_no, NEW.doc_sheet, NEW.doc_rev, person_info_api.get_id_for_user(NEW.user_created));
  RETURN NULL;
END $$;
CREATE TRIGGER doc_issue_access_of_creator AFTER INSERT ON doc_issue FOR EACH ROW EXECUTE FUNCTION doc_issue_access_of_creator();
-- The revisions sent to persons ("distributed to me").
CREATE TABLE doc_dist_list (doc_class text, doc_no text, doc_sheet text, doc_rev text, receiver_person text, objstate text DEFAULT 'Pending');
CREATE TABLE edm_file (doc_class text, doc_no text, doc_sheet text, doc_rev text, doc_type text, file_no int DEFAULT 1,
  file_name text, user_file_name text, local_path text, local_filename text, file_type text, state text DEFAULT 'Checked In',
  checked_out_sign text, checked_out_date timestamp, checked_in_sign text, checked_in_date timestamp, file_data bytea,
  objstate text GENERATED ALWAYS AS (state) STORED, objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion(), PRIMARY KEY (doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_no));
CREATE VIEW edm_file_storage AS SELECT doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_no, file_data FROM edm_file;
CREATE TABLE edm_file_template (doc_class text, doc_no text, doc_sheet text, doc_rev text, format_size text, language_code text,
  template_class text, file_extension text, PRIMARY KEY (doc_class, doc_no, doc_sheet, doc_rev));
CREATE TABLE doc_reference_object (doc_class text, doc_no text, doc_sheet text, doc_rev text, lu_name text, key_ref text,
  category text, obj_type text DEFAULT 'VIEW', objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion(),
  PRIMARY KEY (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref));
-- The logical units that documents can be connected to: every table of a business object with a key and OBJKEY.
CREATE VIEW object_connection AS SELECT v.lu_name, object_connection_sys.get_logical_unit_description(v.lu_name) lu_desc, v.view_name,
  'DocReferenceObject^'::text service_list FROM dictionary_sys_view_tab v
  WHERE EXISTS (SELECT 1 FROM information_schema.table_constraints c WHERE c.table_schema = 'ifsapp' AND c.table_name = lower(v.view_name) AND c.constraint_type = 'PRIMARY KEY')
    AND EXISTS (SELECT 1 FROM information_schema.columns k WHERE k.table_schema = 'ifsapp' AND k.table_name = lower(v.view_name) AND k.column_name = 'objkey');
CREATE TABLE doc_structure_tab (doc_class text, doc_no text, doc_sheet text, doc_rev text, sub_doc_class text, sub_doc_no text, sub_doc_sheet text,
  sub_doc_rev text, PRIMARY KEY (doc_class, doc_no, doc_sheet, doc_rev, sub_doc_class, sub_doc_no, sub_doc_sheet, sub_doc_rev));
CREATE VIEW doc_structure AS SELECT * FROM doc_structure_tab;
-- A step's approval_status is null until the step is handled; current_step_no is the route's first step not approved.
CREATE TABLE approval_routing_tab (lu_name text, key_ref text, step_no int, person_id text, group_id text,
  approval_status text, approval_date timestamp, PRIMARY KEY (lu_name, key_ref, step_no));
CREATE VIEW approval_routing AS SELECT r.*, (SELECT min(c.step_no) FROM approval_routing_tab c WHERE c.lu_name = r.lu_name
  AND c.key_ref = r.key_ref AND c.approval_status IS DISTINCT FROM 'Approved') current_step_no FROM approval_routing_tab r;
CREATE TABLE technical_object_reference (lu_name text, key_ref text, technical_class text, attribute text, attrib_desc text, rowtype text,
  value_text text, value_no double precision, lov_values text, info text);
CREATE TABLE media_item (item_id bigserial PRIMARY KEY, name text, description text, media_file text, media_object bytea, media_thumb bytea, media_text text,
  objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion());
CREATE TABLE media_library (library_id bigserial PRIMARY KEY, lu_name text, key_ref text);
CREATE TABLE media_library_item (library_id bigint, item_id bigint, default_media text DEFAULT 'FALSE', PRIMARY KEY (library_id, item_id));
CREATE VIEW media_library_join AS SELECT l.library_id, l.lu_name, l.key_ref, i.item_id media_item_id, li.default_media, i.name, i.description, i.objid, i.objversion
  FROM media_library l JOIN media_library_item li ON li.library_id = l.library_id JOIN media_item i ON i.item_id = li.item_id;
CREATE TABLE quick_report (quick_report_id text PRIMARY KEY, description text, sql_expression text, category_description text, comments text,
  objid text DEFAULT new_objid(), objversion text DEFAULT new_objversion());

CREATE SCHEMA person_info_api;
CREATE FUNCTION person_info_api.get_name(person_id_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT name FROM ifsapp.person_info WHERE person_id = person_id_';
CREATE FUNCTION person_info_api.get_id_for_user(user_id_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT person_id FROM ifsapp.person_info WHERE user_id = user_id_';
CREATE SCHEMA user_finance_api;
CREATE FUNCTION user_finance_api.get_default_company_func() RETURNS text LANGUAGE sql STABLE AS
  $$SELECT company FROM ifsapp.user_finance WHERE userid = fnd_session_api.get_fnd_user() AND default_company = 'TRUE' LIMIT 1$$;
CREATE SCHEMA user_allowed_site_api;
CREATE FUNCTION user_allowed_site_api.get_default_site() RETURNS text LANGUAGE sql STABLE AS
  $$SELECT contract FROM ifsapp.user_allowed_site WHERE userid = fnd_session_api.get_fnd_user() AND user_site_type = 'DEFAULT SITE' LIMIT 1$$;
CREATE SCHEMA doc_class_api;
CREATE FUNCTION doc_class_api.get_name(doc_class_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT doc_name FROM ifsapp.doc_class WHERE doc_class = doc_class_';
CREATE SCHEMA doc_format_api;
CREATE FUNCTION doc_format_api.get_description(format_size_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT description FROM ifsapp.doc_format WHERE format_size = format_size_';
CREATE SCHEMA document_reason_for_issue_api;
CREATE FUNCTION document_reason_for_issue_api.get_description(reason_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT description FROM ifsapp.document_reason_for_issue WHERE reason_for_issue = reason_ LIMIT 1';
CREATE SCHEMA doc_title_api;
CREATE FUNCTION doc_title_api.get_title(doc_class_ text, doc_no_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT title FROM ifsapp.doc_title WHERE doc_class = doc_class_ AND doc_no = doc_no_';
-- Document numbers are unique across classes (the clients look a revision up by number, sheet and revision).
CREATE SEQUENCE doc_no_seq START 1000001;
-- A new document: its title (numbered from doc_no_seq when no number is given) and
-- its first issue.
CREATE PROCEDURE doc_title_api.new_document(doc_class_ text, INOUT doc_no_ text, INOUT doc_sheet_ text, INOUT doc_rev_ text,
  title_ text, format_size_ text, language_code_ text, attr_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ifsapp.doc_class WHERE doc_class = doc_class_) THEN
    CALL error_sys.record_general('DocTitle', 'NOCLASS: Document class ' || coalesce(doc_class_, '') || ' does not exist.');
  END IF;
  IF doc_no_ IS NULL THEN
    doc_no_ := nextval('ifsapp.doc_no_seq')::text;
  END IF;
  doc_sheet_ := coalesce(doc_sheet_, '1');
  doc_rev_ := coalesce(doc_rev_, 'A1');
  IF NOT EXISTS (SELECT 1 FROM ifsapp.doc_title WHERE doc_class = doc_class_ AND doc_no = doc_no_) THEN
    INSERT INTO ifsapp.doc_title (doc_class, doc_no, title) VALUES (doc_class_, doc_no_, coalesce(title_, doc_no_));
  END IF;
  INSERT INTO ifsapp.doc_issue (doc_class, doc_no, doc_sheet, doc_rev, title, format_size, language_code)
    VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, coalesce(title_, doc_no_), format_size_, language_code_);
  CALL doc_issue_api.modify_attr(doc_class_, doc_no_, doc_sheet_, doc_rev_, attr_);
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, note) VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, 'Created');
END $$;

CREATE SCHEMA doc_issue_api;
CREATE FUNCTION doc_issue_api.get_state(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT state FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_';
-- The logged-on person may see the revision when its access rows name the person or a group of the person.
CREATE FUNCTION doc_issue_api.get_view_access_(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT CASE WHEN EXISTS (SELECT 1 FROM ifsapp.document_issue_access a WHERE a.doc_class = doc_class_ AND a.doc_no = doc_no_ AND a.doc_sheet = doc_sheet_ AND a.doc_rev = doc_rev_
       AND a.view_access = 1 AND (a.person_id = person_info_api.get_id_for_user(fnd_session_api.get_fnd_user()) OR a.group_id IN (SELECT group_id FROM ifsapp.document_group_members
       WHERE person_id IN (person_info_api.get_id_for_user(fnd_session_api.get_fnd_user()), '*')))) THEN 'TRUE' ELSE 'FALSE' END$$;
CREATE FUNCTION doc_issue_api.get_edit_access_(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT CASE WHEN doc_issue_api.get_state(doc_class_, doc_no_, doc_sheet_, doc_rev_) IN ('Preliminary', 'Approval in Progress')
       AND doc_issue_api.get_view_access_(doc_class_, doc_no_, doc_sheet_, doc_rev_) = 'TRUE' THEN 'TRUE' ELSE 'FALSE' END$$;
CREATE FUNCTION doc_issue_api.get_document_access(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT CASE WHEN doc_issue_api.get_edit_access_(doc_class_, doc_no_, doc_sheet_, doc_rev_) = 'TRUE' THEN 'EDIT' ELSE 'VIEW' END$$;
CREATE FUNCTION doc_issue_api.get_correspondent_name(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT correspondent FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_';
CREATE FUNCTION doc_issue_api.latest_revision(doc_class_ text, doc_no_ text, doc_sheet_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT doc_rev FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ ORDER BY dt_cre DESC, doc_rev DESC LIMIT 1';
CREATE FUNCTION doc_issue_api.finite_state_decode__(state_ text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT state_';
-- Writes the attribute string's known fields (LETTER_DATE, CORRESPONDENT, ... DOC_RESP_SIGN) to the issue.
CREATE PROCEDURE doc_issue_api.modify_attr(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, attr_ text) LANGUAGE plpgsql AS $$
DECLARE col text;
BEGIN
  FOREACH col IN ARRAY ARRAY['letter_date', 'correspondent', 'party_type_db', 'attention', 'reference', 'close_by', 'doc_arch_no',
    'doc_arch_status', 'doc_resp_sign', 'security_class', 'description4', 'description5', 'description6', 'doc_post_type_db',
    'language_code', 'reason_for_issue', 'title', 'format_size'] LOOP
    IF strpos(coalesce(attr_, ''), upper(col) || chr(31)) > 0 THEN
      EXECUTE format('UPDATE ifsapp.doc_issue SET %I = $1, objversion = new_objversion() WHERE doc_class = $2 AND doc_no = $3 AND doc_sheet = $4 AND doc_rev = $5', col)
        USING client_sys.get_item_value(upper(col), attr_), doc_class_, doc_no_, doc_sheet_, doc_rev_;
    END IF;
  END LOOP;
END $$;
CREATE PROCEDURE doc_issue_api.modify__(INOUT info_ text, objid_ text, INOUT objversion_ text, INOUT attr_ text, action_ text) LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  SELECT * INTO r FROM ifsapp.doc_issue WHERE objid = objid_;
  IF NOT FOUND THEN CALL error_sys.record_general('DocIssue', 'NOTEXIST: The document revision does not exist.'); END IF;
  IF r.objversion <> objversion_ THEN CALL error_sys.record_general('DocIssue', 'MODIFIED: The document revision was changed by another user.'); END IF;
  IF action_ = 'DO' THEN
    CALL doc_issue_api.modify_attr(r.doc_class, r.doc_no, r.doc_sheet, r.doc_rev, attr_);
    SELECT objversion INTO objversion_ FROM ifsapp.doc_issue WHERE objid = objid_;
  END IF;
  info_ := NULL;
END $$;
CREATE PROCEDURE doc_issue_api.set_state_(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, state_ text) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE ifsapp.doc_issue SET state = state_, objversion = new_objversion()
   WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_;
  IF NOT FOUND THEN CALL error_sys.record_general('DocIssue', 'NOTEXIST: The document revision does not exist.'); END IF;
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, note) VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, state_);
END $$;
-- Released when the class needs no object connection or the revision has one, and no file is checked out.
CREATE PROCEDURE doc_issue_api.release_document_(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND state = 'Checked Out') THEN
    CALL error_sys.record_general('DocIssue', 'CHECKED_OUT: A file of the document is checked out.');
  END IF;
  IF (SELECT obj_conn_req_db FROM ifsapp.doc_class WHERE doc_class = doc_class_) = 'TRUE' AND NOT EXISTS (SELECT 1 FROM ifsapp.doc_reference_object
      WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_) THEN
    CALL error_sys.record_general('DocIssue', 'OBJCONNREQ: The document class requires an object connection.');
  END IF;
  CALL doc_issue_api.set_state_(doc_class_, doc_no_, doc_sheet_, doc_rev_, 'Released');
END $$;
-- A new revision copies the issue and its files (checked in) from the old one.
CREATE PROCEDURE doc_issue_api.new_revision_(doc_class_ text, doc_no_ text, doc_sheet_ text, old_rev_ text, new_rev_ text, rev_comment_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF EXISTS (SELECT 1 FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = new_rev_) THEN
    CALL error_sys.record_general('DocIssue', 'DUPLICATEOBJECT: The revision ' || new_rev_ || ' already exists.');
  END IF;
  INSERT INTO ifsapp.doc_issue (doc_class, doc_no, doc_sheet, doc_rev, title, format_size, language_code, rev_comment, correspondent, letter_date, doc_resp_sign)
    SELECT doc_class, doc_no, doc_sheet, new_rev_, title, format_size, language_code, rev_comment_, correspondent, letter_date, doc_resp_sign
      FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = old_rev_;
  IF NOT FOUND THEN CALL error_sys.record_general('DocIssue', 'NOTEXIST: The document revision does not exist.'); END IF;
  INSERT INTO ifsapp.doc_reference_object (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref, category, obj_type)
    SELECT doc_class, doc_no, doc_sheet, new_rev_, lu_name, key_ref, category, obj_type FROM ifsapp.doc_reference_object
     WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = old_rev_;
  INSERT INTO ifsapp.document_issue_access (doc_class, doc_no, doc_sheet, doc_rev, person_id, group_id, view_access)
    SELECT doc_class, doc_no, doc_sheet, new_rev_, person_id, group_id, view_access FROM ifsapp.document_issue_access
     WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = old_rev_;
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, note) VALUES (doc_class_, doc_no_, doc_sheet_, new_rev_, 'New revision');
END $$;

-- Files of a document revision (ORIGINAL, VIEW) and their check-out state.
CREATE SCHEMA edm_file_api;
CREATE FUNCTION edm_file_api.get_file_name(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT file_name FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ ORDER BY file_no LIMIT 1';
CREATE FUNCTION edm_file_api.get_original_file_name(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT user_file_name FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ ORDER BY file_no LIMIT 1';
CREATE FUNCTION edm_file_api.get_original_file_name(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text, file_no_ int) RETURNS text LANGUAGE sql STABLE AS
  'SELECT user_file_name FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ AND file_no = file_no_';
CREATE FUNCTION edm_file_api.get_state(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT state FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ ORDER BY file_no LIMIT 1';
-- The server's name of a file: <no>-<sheet>-<rev>-<type>.<ext>.
CREATE FUNCTION edm_file_api.generate_file_name(doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text, file_ext_ text) RETURNS text LANGUAGE sql IMMUTABLE AS
  $$SELECT doc_no_ || '-' || doc_sheet_ || '-' || doc_rev_ || '-' || doc_type_ || CASE WHEN coalesce(file_ext_, '') = '' THEN '' ELSE '.' || upper(file_ext_) END$$;
-- The local name of a revision's file: <title> (<class>-<no>-<sheet>-<rev>).<ext>; null when the revision has no such file.
CREATE SCHEMA edm_file_util_api;
CREATE FUNCTION edm_file_util_api.generate_docman_file_name_(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT coalesce(nullif(regexp_replace(di.title, '[\\/:*?"<>|]', '_', 'g'), ''), doc_no_) || ' (' || doc_class_ || '-' || doc_no_ || '-' || doc_sheet_ || '-' || doc_rev_ || ')'
       || coalesce(substring(edm_file_api.get_file_name(doc_class_, doc_no_, doc_sheet_, doc_rev_, doc_type_) FROM '\.[^.]*$'), '')
     FROM ifsapp.doc_issue di WHERE di.doc_class = doc_class_ AND di.doc_no = doc_no_ AND di.doc_sheet = doc_sheet_ AND di.doc_rev = doc_rev_
       AND edm_file_api.get_file_name(doc_class_, doc_no_, doc_sheet_, doc_rev_, doc_type_) IS NOT NULL$$;
-- The file type of an extension (WORD, EXCEL, ...; with or without its dot) as the applications list it; an extension none lists is refused.
CREATE FUNCTION edm_file_api.file_type_of(file_ext_ text) RETURNS text LANGUAGE plpgsql AS $$
DECLARE type_ text := (SELECT file_type FROM ifsapp.edm_application WHERE file_extention = upper(ltrim(file_ext_, '.')));
BEGIN
  IF type_ IS NULL THEN CALL error_sys.record_general('EdmApplication', 'NOFILETYPE: No file type is defined for the extension ' || coalesce(file_ext_, '') || '.'); END IF;
  RETURN type_;
END $$;
-- Adds or replaces a file of the revision; a file that is checked out by another user is refused.
CREATE PROCEDURE edm_file_api.check_in_file(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text, file_ext_ text,
  user_file_name_ text, local_path_ text, file_data_ bytea) LANGUAGE plpgsql AS $$
DECLARE me text := fnd_session_api.get_fnd_user(); r record;
BEGIN
  SELECT * INTO r FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ AND file_no = 1;
  IF FOUND AND r.state = 'Checked Out' AND r.checked_out_sign <> me THEN
    CALL error_sys.record_general('EdmFile', 'NO_CHECK_IN_ACCESS: The file is checked out by ' || r.checked_out_sign || '.');
  END IF;
  IF FOUND AND r.state = 'Checked In' AND doc_type_ = 'ORIGINAL' THEN
    CALL error_sys.record_general('EdmFile', 'ALREADY_CHECKED_IN: The file is already checked in.');
  END IF;
  INSERT INTO ifsapp.edm_file (doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_no, file_name, user_file_name, local_path, local_filename, file_type, state, checked_in_sign, checked_in_date, file_data)
    VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, doc_type_, 1, edm_file_api.generate_file_name(doc_no_, doc_sheet_, doc_rev_, doc_type_, file_ext_),
            user_file_name_, local_path_, edm_file_api.generate_file_name(doc_no_, doc_sheet_, doc_rev_, doc_type_, file_ext_), edm_file_api.file_type_of(file_ext_), 'Checked In', me, localtimestamp(0), file_data_)
    ON CONFLICT (doc_class, doc_no, doc_sheet, doc_rev, doc_type, file_no) DO UPDATE SET
      file_name = EXCLUDED.file_name, user_file_name = coalesce(EXCLUDED.user_file_name, edm_file.user_file_name), local_path = coalesce(EXCLUDED.local_path, edm_file.local_path),
      local_filename = EXCLUDED.local_filename, file_type = EXCLUDED.file_type, state = 'Checked In', checked_out_sign = NULL, checked_out_date = NULL,
      checked_in_sign = me, checked_in_date = localtimestamp(0), file_data = coalesce(EXCLUDED.file_data, edm_file.file_data), objversion = new_objversion();
  IF doc_type_ = 'ORIGINAL' THEN
    UPDATE ifsapp.doc_issue SET file_type = edm_file_api.file_type_of(file_ext_) WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_;
  END IF;
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, note) VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, 'Checked in ' || doc_type_);
END $$;
-- A revision's file is refused to a user who may not view the revision.
CREATE PROCEDURE edm_file_api.check_view_access(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF doc_issue_api.get_view_access_(doc_class_, doc_no_, doc_sheet_, doc_rev_) = 'FALSE' THEN
    CALL error_sys.record_general('EdmFile', 'NO_VIEW_ACCESS: You may not view the document revision.');
  END IF;
END $$;
-- Check-out: only a revision that may be edited, and only one user at a time.
CREATE PROCEDURE edm_file_api.check_out(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text, local_path_ text) LANGUAGE plpgsql AS $$
DECLARE me text := fnd_session_api.get_fnd_user(); r record;
BEGIN
  SELECT * INTO r FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ AND file_no = 1;
  IF NOT FOUND THEN CALL error_sys.record_general('EdmFile', 'NOFILE: The document has no ' || doc_type_ || ' file.'); END IF;
  CALL edm_file_api.check_view_access(doc_class_, doc_no_, doc_sheet_, doc_rev_);
  IF r.state = 'Checked Out' AND r.checked_out_sign = me THEN
    CALL error_sys.record_general('EdmFile', 'ALREADY_CHECKED_OUT_BY_YOU: The file is already checked out by you.');
  ELSIF r.state = 'Checked Out' THEN
    CALL error_sys.record_general('EdmFile', 'CHECKED_OUT_BY_OTHERS: The file is checked out by ' || r.checked_out_sign || '.');
  END IF;
  IF doc_issue_api.get_edit_access_(doc_class_, doc_no_, doc_sheet_, doc_rev_) = 'FALSE' THEN
    CALL error_sys.record_general('EdmFile', 'RELEASED: The document revision is ' || doc_issue_api.get_state(doc_class_, doc_no_, doc_sheet_, doc_rev_) || '.');
  END IF;
  UPDATE ifsapp.edm_file SET state = 'Checked Out', checked_out_sign = me, checked_out_date = localtimestamp(0), local_path = coalesce(local_path_, local_path), objversion = new_objversion()
   WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ AND file_no = 1;
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, note) VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, 'Checked out ' || doc_type_);
END $$;
CREATE PROCEDURE edm_file_api.undo_check_out(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE ifsapp.edm_file SET state = 'Checked In', checked_out_sign = NULL, checked_out_date = NULL, objversion = new_objversion()
   WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_
     AND state = 'Checked Out' AND checked_out_sign = fnd_session_api.get_fnd_user();
  IF NOT FOUND THEN CALL error_sys.record_general('EdmFile', 'NOT_CHECKED_OUT: The file is not checked out by you.'); END IF;
END $$;

CREATE SCHEMA edm_file_storage_api;
CREATE PROCEDURE edm_file_storage_api.write_file_data(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text, file_data_ bytea) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE ifsapp.edm_file SET file_data = file_data_, objversion = new_objversion()
   WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ AND file_no = 1;
  IF NOT FOUND THEN CALL error_sys.record_general('EdmFileStorage', 'NOFILE: The document has no ' || doc_type_ || ' file.'); END IF;
END $$;
-- The file of a revision the user may view.
CREATE FUNCTION edm_file_storage_api.get_file_data(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, doc_type_ text) RETURNS bytea LANGUAGE plpgsql AS $$
BEGIN
  CALL edm_file_api.check_view_access(doc_class_, doc_no_, doc_sheet_, doc_rev_);
  RETURN (SELECT file_data FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = doc_type_ ORDER BY file_no LIMIT 1);
END $$;

-- The content search: the revisions whose stored files hold every word of the criteria (case aside),
-- as "<class> - <no> - <sheet> - <rev>", ranked by how often the words occur; at most max_hits_ of them.
CREATE SCHEMA application_search_sys;
CREATE FUNCTION application_search_sys.get_search_result__(search_domain_ text, criteria_ text, max_hits_ text, only_titles_ text)
  RETURNS TABLE (title text, rank int, hits int) LANGUAGE sql STABLE AS $$
  WITH w AS (SELECT DISTINCT lower(encode(convert_to(lower(x), 'UTF8'), 'escape')) word FROM regexp_split_to_table(criteria_, '\s+') x WHERE x <> ''),
       f AS (SELECT doc_class, doc_no, doc_sheet, doc_rev, lower(encode(file_data, 'escape')) body FROM ifsapp.edm_file WHERE file_data IS NOT NULL)
  SELECT f.doc_class || ' - ' || f.doc_no || ' - ' || f.doc_sheet || ' - ' || f.doc_rev, sum((length(f.body) - length(replace(f.body, w.word, ''))) / length(w.word))::int, count(*)::int
    FROM f JOIN w ON strpos(f.body, w.word) > 0
   GROUP BY 1 HAVING count(DISTINCT w.word) = (SELECT count(*) FROM w) ORDER BY 2 DESC LIMIT max_hits_::int $$;

-- A file operation (READ, ...) is written to the revision's history.
CREATE SCHEMA edm_file_op_announce_api;
CREATE PROCEDURE edm_file_op_announce_api.announce_file_operation(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, operation_ text) LANGUAGE plpgsql AS $$
BEGIN
  INSERT INTO ifsapp.document_issue_history (doc_class, doc_no, doc_sheet, doc_rev, info_category, note) VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, 'File', operation_);
END $$;
-- Makes the revision a template of its class (TEMPLATE_CLASS), format and language (the extension of its original file).
CREATE SCHEMA edm_file_template_api;
CREATE PROCEDURE edm_file_template_api.create_file_template(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, language_code_ text, format_size_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ifsapp.doc_issue WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_) THEN
    CALL error_sys.record_general('EdmFileTemplate', 'NOTEXIST: The document revision does not exist.');
  END IF;
  INSERT INTO ifsapp.edm_file_template (doc_class, doc_no, doc_sheet, doc_rev, format_size, language_code, template_class, file_extension)
    VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, format_size_, language_code_, doc_class_,
            (SELECT substring(file_name FROM '\.([^.]*)$') FROM ifsapp.edm_file WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND doc_type = 'ORIGINAL' LIMIT 1))
    ON CONFLICT (doc_class, doc_no, doc_sheet, doc_rev) DO UPDATE SET format_size = EXCLUDED.format_size, language_code = EXCLUDED.language_code, file_extension = EXCLUDED.file_extension;
END $$;

CREATE SCHEMA doc_reference_object_api;
-- Connects a document revision to an object of a logical unit; the object must exist.
CREATE PROCEDURE doc_reference_object_api.create_new_reference(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text,
  lu_name_ text, key_ref_ text, category_ text, obj_type_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF object_connection_sys.check_object_exists(lu_name_, key_ref_) = 'FALSE' THEN
    CALL error_sys.record_general('DocReferenceObject', 'NOOBJECT: ' || lu_name_ || ' ' || key_ref_ || ' does not exist.');
  END IF;
  INSERT INTO ifsapp.doc_reference_object (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref, category, obj_type)
    VALUES (doc_class_, doc_no_, doc_sheet_, doc_rev_, lu_name_, key_ref_, category_, coalesce(obj_type_, 'VIEW')) ON CONFLICT DO NOTHING;
END $$;
CREATE PROCEDURE doc_reference_object_api.remove_doc_ref(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, lu_name_ text, key_ref_ text) LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM ifsapp.doc_reference_object WHERE doc_class = doc_class_ AND doc_no = doc_no_ AND doc_sheet = doc_sheet_ AND doc_rev = doc_rev_ AND lu_name = lu_name_ AND key_ref = key_ref_;
END $$;
-- The documents an object has (approval routes and connections are both keyed by LU and key reference).
CREATE FUNCTION doc_reference_object_api.exist_reference(lu_name_ text, key_ref_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT CASE WHEN EXISTS (SELECT 1 FROM ifsapp.doc_reference_object WHERE lu_name = lu_name_ AND key_ref = key_ref_) THEN 'TRUE' ELSE 'FALSE' END$$;

CREATE SCHEMA approval_routing_api;
-- Approves the current step of the revision for the logged-on person (its person or a member of its group):
-- 0 the step is approved, 2 the current step is not the person's (nothing changes); persons_ and groups_
-- name the approvers of the steps still open (both empty: every step is approved).
CREATE PROCEDURE approval_routing_api.approve_step(lu_name_ text, key_ref_ text, INOUT result_ int, INOUT persons_ text, INOUT groups_ text) LANGUAGE plpgsql AS $$
DECLARE me text := person_info_api.get_id_for_user(fnd_session_api.get_fnd_user()); step_ int;
BEGIN
  SELECT min(step_no) INTO step_ FROM ifsapp.approval_routing WHERE lu_name = lu_name_ AND key_ref = key_ref_ AND approval_status IS DISTINCT FROM 'Approved';
  UPDATE ifsapp.approval_routing SET approval_status = 'Approved', approval_date = localtimestamp(0)
   WHERE lu_name = lu_name_ AND key_ref = key_ref_ AND step_no = step_
     AND (person_id = me OR group_id IN (SELECT group_id FROM ifsapp.document_group_members WHERE person_id = me));
  result_ := CASE WHEN FOUND THEN 0 ELSE 2 END;
  SELECT string_agg(person_id, ';'), string_agg(group_id, ';') INTO persons_, groups_
    FROM ifsapp.approval_routing WHERE lu_name = lu_name_ AND key_ref = key_ref_ AND approval_status IS DISTINCT FROM 'Approved';
END $$;

CREATE SCHEMA quick_report_api;
CREATE PROCEDURE quick_report_api.write_sql_expression__(INOUT objversion_ text, rowid_ text, lob_loc_ text) LANGUAGE plpgsql AS $$
BEGIN
  UPDATE ifsapp.quick_report SET sql_expression = lob_loc_, objversion = new_objversion() WHERE objid = rowid_ RETURNING objversion INTO objversion_;
END $$;

CREATE SCHEMA doc_issue_cfp;
CREATE PROCEDURE doc_issue_cfp.cf_modify__(INOUT info_ text, objid_ text, attr_cf_ text, attr_ text, action_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF action_ = 'DO' THEN
    UPDATE ifsapp.doc_issue SET security_class = client_sys.get_item_value('SECURITY_CLASS', attr_cf_) WHERE objid = objid_;
  END IF;
END $$;

CREATE PROCEDURE doc_issue_api.update_doc(doc_class_ text, doc_no_ text, doc_sheet_ text, doc_rev_ text, INOUT attr_ text) LANGUAGE plpgsql AS $$
BEGIN CALL doc_issue_api.modify_attr(doc_class_, doc_no_, doc_sheet_, doc_rev_, attr_); END $$;
CREATE PROCEDURE doc_title_api.modify__(INOUT info_ text, objid_ text, INOUT objversion_ text, INOUT attr_ text, action_ text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ifsapp.doc_title WHERE objid = objid_ AND objversion = objversion_) THEN
    CALL error_sys.record_general('DocTitle', 'MODIFIED: The document title was changed by another user.');
  END IF;
  IF action_ = 'DO' THEN
    UPDATE ifsapp.doc_title SET title = coalesce(client_sys.get_item_value('TITLE', attr_), title), info = coalesce(client_sys.get_item_value('INFO', attr_), info),
      objversion = new_objversion() WHERE objid = objid_ RETURNING objversion INTO objversion_;
  END IF;
  info_ := NULL;
END $$;
CREATE TABLE fnd_event_log (lu_name text, event_id text, message text, identity text, dt_cre timestamp);

-- Business objects that documents are connected to and that Get Info reads --------------------
CREATE TABLE customer_order (order_no text PRIMARY KEY, customer_no text, customer_po_no text, contract text, order_date timestamp, wanted_delivery_date timestamp, currency_code text, state text);
CREATE TABLE customer_order_line (order_no text, line_no text, rel_no text, line_item_no text, catalog_no text, catalog_desc text, buy_qty_due numeric, state text, PRIMARY KEY (order_no, line_no, rel_no, line_item_no));
CREATE TABLE customer_info (customer_id text PRIMARY KEY, name text, address1 text, zip_code text, city text, country text, e_mail text, phone text);
CREATE TABLE supplier_info (supplier_id text PRIMARY KEY, name text, address1 text, zip_code text, city text, country text, e_mail text, phone text);
-- SupplierInfoGeneral: the supplier unit that documents are connected to from IFS 10 on.
CREATE TABLE supplier_info_general (supplier_id text PRIMARY KEY, name text);
CREATE TABLE company_person (company_id text, emp_no text, person_id text, job_title text, e_mail text, phone text, PRIMARY KEY (company_id, emp_no));
CREATE TABLE shop_ord (order_no text, release_no text, sequence_no text, part_no text, contract text, revised_qty_due numeric, need_date timestamp, state text, PRIMARY KEY (order_no, release_no, sequence_no));
CREATE TABLE active_separate (wo_no text PRIMARY KEY, contract text, mch_code text, err_descr text, customer_no text, reg_date timestamp, state text);
CREATE TABLE active_round (wo_no text PRIMARY KEY, rounddef_id text, description text, plan_s_date timestamp);
CREATE TABLE purchase_order (order_no text PRIMARY KEY, vendor_no text, contract text, order_date timestamp, buyer_code text, currency_code text, state text);
CREATE TABLE order_quotation (quotation_no text PRIMARY KEY, customer_no text, contract text, date_entered timestamp, state text);
CREATE TABLE budget_version (company text, budget_version text, budget_year text, ledger_id text, description text, state text, PRIMARY KEY (company, budget_version, budget_year, ledger_id));
CREATE TABLE tender_submission (contract_no text, customer_line_no text, sequence_no text, description text, submission_date timestamp, state text, PRIMARY KEY (contract_no, customer_line_no, sequence_no));
CREATE TABLE equipment_object (contract text, mch_code text, mch_name text, obj_level text, location_id text, state text, sup_mch_code text, operational_status_db text DEFAULT 'IN_OPERATION', PRIMARY KEY (contract, mch_code));
CREATE TABLE pm_action (pm_no text, pm_revision text, description text, contract text, mch_code text, state text, PRIMARY KEY (pm_no, pm_revision));
CREATE TABLE project (project_id text PRIMARY KEY, name text, description text, manager text, state text);
CREATE TABLE sub_project (project_id text, sub_project_id text, description text, manager text, PRIMARY KEY (project_id, sub_project_id));
CREATE TABLE activity (activity_seq text PRIMARY KEY, project_id text, sub_project_id text, activity_no text, description text, early_start timestamp, early_finish timestamp, total_work numeric);
CREATE TABLE cc_case (case_id text PRIMARY KEY, title text, customer_id text, description text, state text);
CREATE TABLE part_catalog (part_no text PRIMARY KEY, description text, unit_code text);
CREATE TABLE maint_task (task_no text PRIMARY KEY, description text, wo_no text, state text);
CREATE TABLE sales_contract (contract_no text PRIMARY KEY, contract_name text, customer_id text, state text);
CREATE TABLE package_object (package_no text PRIMARY KEY, description text, state text);
CREATE TABLE material_requisition (order_no text PRIMARY KEY, contract text, int_customer_no text, due_date timestamp, state text);
CREATE TABLE c_mass_com_head (masscom_id text PRIMARY KEY, description text, communication_method text, state text);
CREATE TABLE c_mass_com_line_tab (mass_com_id text, line_no text, sent_to_printer text DEFAULT 'FALSE', PRIMARY KEY (mass_com_id, line_no));
CREATE TABLE c_mass_com_attachment_tab (mass_com_id text, doc_class text, doc_no text, doc_sheet text, doc_rev text, sent_to_printer text DEFAULT 'FALSE',
  PRIMARY KEY (mass_com_id, doc_class, doc_no, doc_sheet, doc_rev));
CREATE TABLE doc_subject (subject_no text, subject_rev text, subject_ver text, description text, parent_subject_no text, subject_name text, subject_mode_db text DEFAULT 'A', PRIMARY KEY (subject_no, subject_rev, subject_ver));
CREATE TABLE doc_folder (folder_sequence text PRIMARY KEY, folder_name text, description text, folder_owner text, personal_db text DEFAULT 'FALSE',
  parent_folder_sequence text, read_only text DEFAULT '0', folder_identifier text);
CREATE TABLE support_variance (issue_id text PRIMARY KEY, description text, customer_id text, state text);
CREATE TABLE work_order_quotation (quotation_id text PRIMARY KEY, description text, customer_no text, state text);
CREATE TABLE incident_case (incident_reference_no text PRIMARY KEY, description text, incident_date timestamp, state text);
CREATE TABLE return_material (rma_no text PRIMARY KEY, customer_no text, contract text, date_requested timestamp, state text);
CREATE TABLE eng_part_revision (part_no text, part_rev text, description text, state text, PRIMARY KEY (part_no, part_rev));
CREATE TABLE analysis_result (analysis_no text PRIMARY KEY, description text, result_value text, state text);
CREATE TABLE doc_folder_document (folder_sequence text, doc_class text, doc_no text, doc_sheet text, doc_rev text,
  PRIMARY KEY (folder_sequence, doc_class, doc_no, doc_sheet, doc_rev));
CREATE SCHEMA customer_info_api;
CREATE FUNCTION customer_info_api.get_name(customer_id_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT name FROM ifsapp.customer_info WHERE customer_id = customer_id_';
CREATE SCHEMA supplier_info_api;
CREATE FUNCTION supplier_info_api.get_name(supplier_id_ text) RETURNS text LANGUAGE sql STABLE AS 'SELECT name FROM ifsapp.supplier_info WHERE supplier_id = supplier_id_';
-- The name of a correspondent that is a customer or a supplier.
CREATE FUNCTION doc_issue_api.get_correspondent_name(correspondent_ text, party_type_ text) RETURNS text LANGUAGE sql STABLE AS
  $$SELECT CASE upper(party_type_) WHEN 'CUSTOMER' THEN customer_info_api.get_name(correspondent_) WHEN 'SUPPLIER' THEN supplier_info_api.get_name(correspondent_) END$$;

-- Every view of a logical unit has OBJID and OBJKEY (the searches pick rows by them and read key references back).
DO $$
DECLARE t text;
BEGIN
  FOR t IN SELECT c.table_name FROM information_schema.table_constraints c WHERE c.table_schema = 'ifsapp' AND c.constraint_type = 'PRIMARY KEY'
           AND NOT EXISTS (SELECT 1 FROM information_schema.columns k WHERE k.table_schema = 'ifsapp' AND k.table_name = c.table_name AND k.column_name = 'objkey') LOOP
    EXECUTE format('ALTER TABLE ifsapp.%I ADD COLUMN IF NOT EXISTS objid text DEFAULT new_objid(), ADD COLUMN objkey text DEFAULT new_objid()', t);
  END LOOP;
END $$;
