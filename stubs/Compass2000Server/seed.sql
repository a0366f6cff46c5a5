-- Seed of the stand-in back-end server's database (PostgreSQL); drops and recreates its tables.
DROP TABLE IF EXISTS USERS, DOCUMENTS, FOLDERS;

CREATE TABLE USERS (
	RECID serial PRIMARY KEY,
	NAME text UNIQUE NOT NULL,
	PASSWORD text NOT NULL,
	GROUPS text,
	ISADMIN boolean NOT NULL DEFAULT false,
	ENV text
);
INSERT INTO USERS (NAME, PASSWORD, GROUPS, ISADMIN, ENV) VALUES
	('admin', 'admin', 'ADMIN,ENGINEERING', true, ''),
	('user', 'user', 'ENGINEERING', false, ''),
	('newpw', 'newpw', 'ENGINEERING', false, 'CHANGE_PWD=1');

CREATE TABLE DOCUMENTS (
	RECID serial PRIMARY KEY,
	AIMKEY integer UNIQUE NOT NULL,
	TITLE text,
	PAGES integer,
	CREATED date,
	STATUS text,
	FILENAME text
);
INSERT INTO DOCUMENTS (AIMKEY, TITLE, PAGES, CREATED, STATUS, FILENAME) VALUES
	(1001, 'Assembly drawing pump housing', 3, '2015-02-11', 'released', 'pump_housing.dwg'),
	(1002, 'Assembly instructions gearbox', 24, '2016-07-30', 'released', 'gearbox_instructions.pdf'),
	(1003, 'Axle specification', 7, '2019-11-05', 'draft', 'axle_spec.txt'),
	(1004, 'Bearing catalogue', 120, '2014-04-18', 'released', 'bearings.pdf'),
	(1005, 'Bill of materials conveyor', 12, '2021-01-22', 'in review', 'conveyor_bom.xlsx'),
	(1006, 'Bolt torque table', 2, '2017-09-09', 'released', 'bolt_torque.xls'),
	(1007, 'Cable routing plan', 9, '2022-03-14', 'draft', 'cable_routing.dwg'),
	(1008, 'Calibration report sensor A', 5, '2018-06-01', 'released', 'calibration_a.pdf'),
	(1009, 'Change request 17', 1, '2023-05-08', 'in review', 'cr17.docx'),
	(1010, 'Circuit diagram control unit', 4, '2016-12-12', 'released', 'control_unit.dwg'),
	(1011, 'Design review minutes', 6, '2020-08-19', 'released', 'review_minutes.docx'),
	(1012, 'Drive shaft drawing', 2, '2015-10-27', 'obsolete', 'drive_shaft.dwg'),
	(1013, 'Electrical safety test', 15, '2019-02-02', 'released', 'safety_test.pdf'),
	(1014, 'Enclosure sheet metal part', 3, '2021-09-30', 'draft', 'enclosure.dwg'),
	(1015, 'Failure mode analysis', 31, '2018-01-15', 'in review', 'fmea.xlsx'),
	(1016, 'Flange detail', 1, '2014-11-03', 'obsolete', 'flange.dwg'),
	(1017, 'Gasket material data', 8, '2017-03-21', 'released', 'gasket_data.pdf'),
	(1018, 'Hydraulic schematic', 10, '2020-02-29', 'released', 'hydraulics.dwg'),
	(1019, 'Installation manual', 56, '2022-10-10', 'released', 'installation.pdf'),
	(1020, 'Lifting lug calculation', 11, '2016-05-05', 'draft', 'lifting_lug.xlsx'),
	(1021, 'Maintenance schedule', 14, '2023-01-09', 'released', 'maintenance.xlsx'),
	(1022, 'Motor data sheet', 2, '2015-06-16', 'released', 'motor.pdf'),
	(1023, 'Nameplate layout', 1, '2019-07-07', 'draft', 'nameplate.dwg'),
	(1024, 'Packaging specification', 5, '2021-04-12', 'released', 'packaging.docx'),
	(1025, 'Pressure test protocol', 13, '2017-12-01', 'released', 'pressure_test.pdf'),
	(1026, 'Quality plan', 22, '2018-09-24', 'in review', 'quality_plan.docx'),
	(1027, 'Risk assessment', 18, '2022-06-06', 'released', 'risk.xlsx'),
	(1028, 'Shaft seal drawing', 2, '2014-08-08', 'released', 'shaft_seal.dwg'),
	(1029, 'Software release notes', 9, '2023-09-18', 'draft', 'release_notes.txt'),
	(1030, 'Test plan prototype', 27, '2020-11-11', 'released', 'test_plan.docx'),
	(1031, 'User manual', 80, '2021-12-20', 'released', 'user_manual.pdf'),
	(1032, 'Welding procedure', 6, '2016-02-14', 'obsolete', 'welding.pdf');

CREATE TABLE FOLDERS (
	RECID serial PRIMARY KEY,
	AIMKEY integer UNIQUE NOT NULL,
	NAME text
);
INSERT INTO FOLDERS (AIMKEY, NAME) VALUES
	(2001, 'Projects'),
	(2002, 'Standards'),
	(2003, 'Archive');
