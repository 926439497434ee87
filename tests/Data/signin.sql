-- Sign-in data: user si_u (password si_p, its lowercase hex MD5 in passwd), factory 90, two PDA
-- functions through one role, and a disabled user.
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (9001, 'si_u', 'Sign User', '9093ebaaec5d849911309e158b93b662', 90, 'Y')
INSERT INTO sys_emp (emp_id, emp_no, emp_name, passwd, factory_id, enabled) VALUES (9002, 'si_off', 'Off User', '9093ebaaec5d849911309e158b93b662', 90, 'N')
INSERT INTO sys_program_fun (fun_name, fun_type) VALUES ('PDA_SiReceive', 'PDA')
INSERT INTO sys_program_fun (fun_name, fun_type) VALUES ('PDA_SiMove', 'PDA')
INSERT INTO sys_program_fun (fun_name, fun_type) VALUES ('WEB_SiReport', 'WEB')
INSERT INTO sys_role_privliege (role_id, fun_name) VALUES (9001, 'PDA_SiReceive')
INSERT INTO sys_role_privliege (role_id, fun_name) VALUES (9001, 'PDA_SiMove')
INSERT INTO sys_role_privliege (role_id, fun_name) VALUES (9001, 'WEB_SiReport')
INSERT INTO sys_role_emp (role_id, emp_id) VALUES (9001, 9001)
GO
